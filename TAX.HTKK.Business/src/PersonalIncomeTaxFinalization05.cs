/*
 * Drives a four-sheet declaration form in a FarPoint spread. The cover at index 0 carries
 * indicator cells in column I, the list sheets feed per-row formulas, and a last sheet supplies
 * message texts read from column E. Load handlers lock cells and build header buttons. Edit
 * handlers rewrite row formulas and then copy summary values from column Q of the cover onto the
 * matching indicator cells, while click handlers open template workbooks, tick rows and sort.
 * isValidDuLieuTK runs Validate_0 to Validate_3, which colour faulty cells pink or yellow and set
 * each tab's colour from a level seeded by the caller's levelWarning dictionary. The month count
 * AutoBindData_0 writes to cover cell Q4 feeds Validate_1's ceiling, and several checks read
 * helper formula columns, so the sheets must have recalculated before validation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Event handlers for the declaration and its three lists. The host finds them by name suffix,
    /// which is the sheet index: 0 is the cover, 1 and 2 are the lists, 3 is the annex. The last
    /// sheet holds the message texts.
    /// </summary>
    public class PersonalIncomeTaxFinalization05
    {
        /// <summary>
        /// Each field holds the column number that ColumnLettersToIndex returns for its letter.
        /// Every cell access below subtracts 1 from it, while CellChange_1 and CellChange_2 compare
        /// the edited column with these fields directly, so the same field serves both uses.
        /// </summary>
        private int odrColC = HTKKFile.ColumnLettersToIndex("C");
        private int odrColD = HTKKFile.ColumnLettersToIndex("D");
        private int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
        private int odrColF = HTKKFile.ColumnLettersToIndex("F");
        private int odrColG = HTKKFile.ColumnLettersToIndex("G");
        private int odrColH = HTKKFile.ColumnLettersToIndex("H");
        private int odrColI = HTKKFile.ColumnLettersToIndex("I");
        private int odrColJ = HTKKFile.ColumnLettersToIndex("J");
        private int odrColK = HTKKFile.ColumnLettersToIndex("K");
        private int odrColL = HTKKFile.ColumnLettersToIndex("L");
        private int odrColM = HTKKFile.ColumnLettersToIndex("M");
        private int odrColN = HTKKFile.ColumnLettersToIndex("N");
        private int odrColO = HTKKFile.ColumnLettersToIndex("O");
        /// <summary>
        /// Column R of list 1 is the target CellChange_1 rewrites with a formula pointing at column
        /// AR of the same row, whenever one of the value columns of that row is edited.
        /// </summary>
        private int odrColR = HTKKFile.ColumnLettersToIndex("R");
        /// <summary>
        /// In these formula templates every "###" is replaced with a 1-based sheet row number
        /// before the formula is set.
        /// </summary>
        private string CT16formula = "ROUND(H###*0.1,0)";
        private string CT17formula = "IF(OR(F###=\"1\",F###=\"x\",F###=\"X\",F###=TRUE),ROUND(I###*0.2*0.5,0),ROUND(I###*0.1*0.5,0))";
        private string CT22PL051Formula = "ROUND(IF(OR(G###=\"1\",G###=\"x\",G###=\"X\",G###=TRUE),IF($G$5=\"2009\",IF(BD###-R###>0,BD###-R###,0),IF(AND($G$5=\"2012\",AP###<=5000000),IF((AQ###-R###)/2>0,(AQ###-R###)/2,0),IF(AQ###-R###>0,AQ###-R###,0))),0),0)";
        private string CT23PL051Formula = "IF(OR(G###=\"1\",G###=\"x\",G###=\"X\",G###=TRUE),IF(T###-Q###<0,ABS(T###-Q###),0),0)";
        private string CT24PL051Formula = "IF(OR(G###=\"1\",G###=\"x\",G###=\"X\",G###=TRUE),IF(T###-Q###>=0,T###-Q###,0),0)";
        /// <summary>
        /// Set by AutoBindData_0 from the period's month count and read only there, where it
        /// decides whether the checkbox and three summary rows on the cover are unlocked.
        /// </summary>
        private bool IsQTKTN = false;
        /// <summary>
        /// Instance state that lives as long as this object, so the sort direction carries over
        /// between clicks. With the initial true value, the first sort on list 1 and the first
        /// numeric sort on list 2 are ascending, while the first text sort by column C on list 2
        /// puts larger text first.
        /// </summary>
        private bool isGiamDan = true;
        /// <summary>
        /// These ids are kept as text and turned into indexes by the properties below on each read.
        /// The result of ArrayCellId is used as [column, row], and both indexes go straight into
        /// Cells with no 1 subtracted.
        /// </summary>
        private string cellId_chkQTKTN = "D_4";
        private string cellId_lyDo = "D_6";

        /// <summary>
        /// Parses the cell id again on every access instead of keeping the array, unlike the
        /// CellID_ fields below, which are parsed once when the object is built.
        /// </summary>
        private int[] CellId_chkQTKTN
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_chkQTKTN);
            }
        }

        /// <summary>
        /// Same pattern for the reason cell, which ButtonClick_0, AutoBindData_0 and Validate_0
        /// lock, clear or check according to the checkbox.
        /// </summary>
        private int[] CellId_lyDo
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_lyDo);
            }
        }
        // CellId
        private int[] CellID_Ct21 = GeneralFunctions.ArrayCellId("I_36");
        private int[] CellID_Ct22 = GeneralFunctions.ArrayCellId("I_37");
        private int[] CellID_Ct21_PL01 = GeneralFunctions.ArrayCellId("Q_36");
        private int[] CellID_Ct22_PL01 = GeneralFunctions.ArrayCellId("Q_37");
        private int[] CellID_Ct24 = GeneralFunctions.ArrayCellId("I_39");
        private int[] CellID_Ct24_PL = GeneralFunctions.ArrayCellId("Q_39");
        private int[] CellID_Ct25 = GeneralFunctions.ArrayCellId("I_40");
        private int[] CellID_Ct26 = GeneralFunctions.ArrayCellId("I_41");
        private int[] CellID_Ct26_PL = GeneralFunctions.ArrayCellId("Q_41");
        private int[] CellID_Ct27 = GeneralFunctions.ArrayCellId("I_42");
        private int[] CellID_Ct28 = GeneralFunctions.ArrayCellId("I_43");
        private int[] CellID_Ct29 = GeneralFunctions.ArrayCellId("I_44");
        private int[] CellID_Ct29_PL = GeneralFunctions.ArrayCellId("Q_44");
        private int[] CellID_Ct30 = GeneralFunctions.ArrayCellId("I_45");
        private int[] CellID_Ct30_PL = GeneralFunctions.ArrayCellId("Q_45");
        private int[] CellID_Ct31 = GeneralFunctions.ArrayCellId("I_46");
        private int[] CellID_Ct32 = GeneralFunctions.ArrayCellId("I_47");
        private int[] CellID_Ct32_PL = GeneralFunctions.ArrayCellId("Q_47");
        private int[] CellID_Ct33 = GeneralFunctions.ArrayCellId("I_48");
        private int[] CellID_Ct33_PL = GeneralFunctions.ArrayCellId("Q_48");
        private int[] CellID_Ct35 = GeneralFunctions.ArrayCellId("I_50");
        private int[] CellID_Ct35_PL = GeneralFunctions.ArrayCellId("Q_50");
        private int[] CellID_Ct36 = GeneralFunctions.ArrayCellId("I_51");
        private int[] CellID_Ct36_PL = GeneralFunctions.ArrayCellId("Q_51");
        private int[] CellID_Ct37 = GeneralFunctions.ArrayCellId("I_52");
        private int[] CellID_Ct38 = GeneralFunctions.ArrayCellId("I_53");
        private int[] CellID_Ct38_PL = GeneralFunctions.ArrayCellId("Q_53");
        private int[] CellID_Ct39 = GeneralFunctions.ArrayCellId("I_54");
        /// <summary>
        /// Ct40 and Ct41 are refreshed only when column H changes on list 2, through CellChange_2.
        /// </summary>
        private int[] CellID_Ct40 = GeneralFunctions.ArrayCellId("I_55");
        private int[] CellID_Ct40_PL = GeneralFunctions.ArrayCellId("Q_55");
        private int[] CellID_Ct41 = GeneralFunctions.ArrayCellId("I_56");
        private int[] CellID_Ct41_PL = GeneralFunctions.ArrayCellId("Q_56");
        private int[] CellID_Ct42 = GeneralFunctions.ArrayCellId("I_60");
        private int[] CellID_Ct43 = GeneralFunctions.ArrayCellId("I_61");
        private int[] CellID_Ct44 = GeneralFunctions.ArrayCellId("I_62");
        /// <summary>
        /// E21 is read from list 1 itself by Validate_1 for the missing-name message, and E85 is
        /// read from the cover by Validate_0. All other messages come from column E of the last
        /// sheet.
        /// </summary>
        private int[] CellId_E21 = GeneralFunctions.ArrayCellId("E_21");
        private int[] CellId_E85 = GeneralFunctions.ArrayCellId("E_85");


        /// <summary>
        /// Indexes into the cover's StaticCells template list, as read by AutoBindData_0.
        /// </summary>
        public int idxCellTpl_ct25 { get { return 8; } }
        public int idxCellTpl_ct27 { get { return 10; } }
        public int idxCellTpl_ct28 { get { return 11; } }
        /// <summary>
        /// Within this class only ct29, ct30, ct32, ct33, ct35 and ct36 are read. AutoBindData_0
        /// feeds each value to double.Parse, so the template entry at that index must hold a number
        /// or the bind fails.
        /// </summary>
        public int idxCellTpl_ct29 { get { return 12; } }
        public int idxCellTpl_ct30 { get { return 13; } }
        public int idxCellTpl_ct31 { get { return 14; } }
        public int idxCellTpl_ct32 { get { return 15; } }
        public int idxCellTpl_ct33 { get { return 16; } }
        public int idxCellTpl_ct34 { get { return 17; } }
        public int idxCellTpl_ct35 { get { return 18; } }
        public int idxCellTpl_ct36 { get { return 19; } }
        public int idxCellTpl_ct37 { get { return 20; } }
        public int idxCellTpl_ct38 { get { return 21; } }
        public int idxCellTpl_ct39 { get { return 22; } }
        public int idxCellTpl_ct40 { get { return 23; } }
        public int idxCellTpl_ct41 { get { return 24; } }
        public int idxCellTpl_ct42 { get { return 25; } }
        public int idxCellTpl_ct43 { get { return 26; } }
        public int idxCellTpl_ct44 { get { return 27; } }


        /**
         * Tự động điền dữ liệu
         */
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any failure here, such as a template value that double.Parse rejects or a checkbox
            // cell whose value cannot be unboxed as bool, is logged and rethrown. The cells
            // already written before the failure keep their new state.
            try
            {
                // The template values used to refill the summary rows come from the StaticCells
                // list of the cover's sheet info, indexed by the idxCellTpl_ properties.
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                // Counts the months in the declared period, with both ends included. From month 3
                // to month 12 of the same year gives 0*12 + 12 - 3 + 1 = 10. Across a year
                // boundary, month 11 to month 2 of the next year gives 1*12 + 2 - 11 + 1 = 4.
                int iSoThang = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12
                               + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                // The month count lands in Q4 of the cover sheet. Validate_1 later multiplies it
                // by 1,000,000 to get the per-row ceiling, so it must be written here before any
                // validation runs.
                sView.Cells[3, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = iSoThang;
                // Fewer than 12 months marks this as a declaration that does not cover the whole
                // year. That flag then decides which cells below stay editable.
                IsQTKTN = iSoThang < 12;

                // These are 0-based sheet rows of summary cells in column I, so 43 is sheet row
                // 44. They are refilled from ct29, ct30, ct32, ct33, ct35 and ct36, in that order.
                // The rows come in pairs: the first of each pair is filled only while locked, and
                // the second is always refilled.
                int rowCt42 = 43;
                int rowCt43 = 44;
                int rowCt44 = 46;
                int rowCt45 = 47;
                int rowCt46 = 49;
                int rowCt47 = 50;

                // The checkbox is unlocked only for a part-year period. For a full year it stays
                // locked, so the user cannot tick it.
                GeneralFunctions.ChangeLockedCell(sView, CellId_chkQTKTN[1], CellId_chkQTKTN[0], !IsQTKTN);

                // A value is copied from the template into this cell only while the cell is
                // locked. Once the user has unlocked it, their entry is kept.
                if (sView.Cells[rowCt42, odrColI - 1].Locked) sView.Cells[rowCt42, odrColI - 1].Value = double.Parse(sheet.StaticCells[idxCellTpl_ct29].Value);

                // Each odd-numbered summary row is unlocked for a part-year period and locked for
                // a full year. Either way it is refilled from the template first.
                GeneralFunctions.ChangeLockedCell(sView, rowCt43, odrColI - 1, !IsQTKTN);
                sView.Cells[rowCt43, odrColI - 1].Value = double.Parse(sheet.StaticCells[idxCellTpl_ct30].Value);

                // Second pair. Row 46 follows the fill-only-while-locked rule, and row 47 below
                // gets its lock from the period length and is always refilled.
                if (sView.Cells[rowCt44, odrColI - 1].Locked) sView.Cells[rowCt44, odrColI - 1].Value = double.Parse(sheet.StaticCells[idxCellTpl_ct32].Value);

                GeneralFunctions.ChangeLockedCell(sView, rowCt45, odrColI - 1, !IsQTKTN);
                sView.Cells[rowCt45, odrColI - 1].Value = double.Parse(sheet.StaticCells[idxCellTpl_ct33].Value);

                // Third pair, same pattern. The rows between the pairs, 45 and 48, are not touched
                // by this method.
                if (sView.Cells[rowCt46, odrColI - 1].Locked)
                {
                    sView.Cells[rowCt46, odrColI - 1].Value = double.Parse(sheet.StaticCells[idxCellTpl_ct35].Value);
                }

                GeneralFunctions.ChangeLockedCell(sView, rowCt47, odrColI - 1, !IsQTKTN);
                sView.Cells[rowCt47, odrColI - 1].Value = double.Parse(sheet.StaticCells[idxCellTpl_ct36].Value);

                // Mở khóa lyDo nếu chkQTKTN được chọn
                bool isChkQTKTN = (bool)sView.Cells[CellId_chkQTKTN[1], CellId_chkQTKTN[0]].Value;
                // The reason cell's lock follows the checkbox read just above. Unlike
                // ButtonClick_0, an unticked box here only locks the cell and leaves any text
                // already in it.
                if (isChkQTKTN)
                    sView.Cells[CellId_lyDo[1], CellId_lyDo[0]].Locked = false;
                else
                    sView.Cells[CellId_lyDo[1], CellId_lyDo[0]].Locked = true;
               
                // CT35 is always left editable here, whatever the period length.
                sView.Cells[CellID_Ct35[1], CellID_Ct35[0]].Locked = false;
            }
            catch (Exception ex)
            {
                // The method name comes from reflection, so the log entry names AutoBindData_0
                // whichever step failed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // "throw ex" resets the stack trace to this method. The logged copy above is the
                // one with the original trace.
                throw ex;
            }
        }

        /**
          * Bắt sự kiện click trên button
          * ButtonClick_[index] thì index trùng vị trí sheet cần bắt sự kiện
          */
        #region Sheet[0]

        /**
        * Bắt sự kiện click trên button
        * ButtonClick_[index] thì index = vị trí sheet
        */
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Every click on the cover runs this, whatever cell was clicked, so the reason cell's
            // lock is re-applied from the checkbox each time. A checkbox value that cannot be
            // unboxed as bool throws and is logged and rethrown.
            try
            {
                // Same locking rule as in AutoBindData_0. Here, when the box is cleared, the
                // reason text is also reset before the cell is locked, so no stale reason stays in
                // the form.
                bool isChkQTKTN = (bool)winFpSpread.Sheets[0].Cells[CellId_chkQTKTN[1], CellId_chkQTKTN[0]].Value;
                // Mở khóa lyDo nếu chkQTKTN được chọn
                if (isChkQTKTN)
                    winFpSpread.Sheets[0].Cells[CellId_lyDo[1], CellId_lyDo[0]].Locked = false;
                else
                {
                    // ResetValue empties the reason before locking, so an unticked box leaves the
                    // reason cell both empty and locked. Validate_0 then has nothing stale to
                    // report.
                    winFpSpread.Sheets[0].Cells[CellId_lyDo[1], CellId_lyDo[0]].ResetValue();
                    winFpSpread.Sheets[0].Cells[CellId_lyDo[1], CellId_lyDo[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Sheet[3]

        /**
         * Bắt sự kiện click trên button
         * ButtonClick_[index] thì index = vị trí sheet
         */
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Only the 0-based cell at row 2, column 3 (sheet cell D3) reacts. Clicks anywhere
            // else on the annex do nothing in this handler.
            try
            {
                // Button mở bảng kê mẫu
                if (idxRow == 2 && idxCol == 3)
                {
                    // ShowBangKe catches its own errors and shows a message, so a missing template
                    // never reaches this catch.
                    ShowBangKe("Bang_Ke_05_3_QTT.xls");
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Sheet[1]
        /**
       * Bắt sự kiện click trên button
       * ButtonClick_[index] thì index = vị trí sheet
       */
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // One handler serves every click on list 1. Each block below tests the clicked 0-based
            // cell on its own, so more than one block may run for the same click, for example a
            // data row in column G.
            try
            {
                // Button mở bảng kê mẫu
                if (idxRow == 2 && idxCol == 3)
                {
                    // Like the annex, list 1 opens its template workbook from cell D3.
                    ShowBangKe("Bang_Ke_05_1_QTT.xls");
                }
                // The sheet cells and the template metadata for list 1 share index 1, and the
                // blocks below use both: cells for values and locks, metadata for row starts and
                // column positions.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[1];
                // These locals hide the class fields of the same names and hold the same values,
                // so the comparisons below would give the same result with either.
                int odrColD = HTKKFile.ColumnLettersToIndex("D");
                int odrColG = HTKKFile.ColumnLettersToIndex("G");
                int odrColH = HTKKFile.ColumnLettersToIndex("H");
                int odrColQ = HTKKFile.ColumnLettersToIndex("Q");
                int colS = HTKKFile.ColumnLettersToIndex("S");
                int odrColB = HTKKFile.ColumnLettersToIndex("B");
                // 1-based header rows: row 17 holds the D and Q sort buttons, row 18 the H sort
                // button, and row 20 the select-rows button in column G, all built by
                // AutoBindData_1.
                int iRowSum = 17;
                int iRowPercent = 18;
                int iRowSelect = 20;
                // Column T. When G is ticked the amount depends on the text in $G$5: for "2009" it
                // is BD - R; for "2012" with AP at most 5,000,000 it is (AQ - R) / 2; otherwise AQ
                // - R. Each is floored at 0 and rounded. Example with "2012", AP = 4,000,000, AQ =
                // 3,000,000, R = 1,000,000: (3,000,000 - 1,000,000) / 2 = 1,000,000.
                string CT20formulaT = "ROUND(IF(OR(G###=\"1\",G###=\"x\",G###=\"X\",G###=TRUE)," +
                                            "IF($G$5=\"2009\",IF(BD###-R###>0,BD###-R###,0)," + // 2009
                                            "IF(AND($G$5=\"2012\",AP###<=5000000)," +
                                            "IF((AQ###-R###)/2>0,(AQ###-R###)/2,0)," + // 2012
                                            "IF(AQ###-R###>0,AQ###-R###,0))),0),0)";
                // Column U holds Q - T when T is below Q and G is ticked, and 0 otherwise. With T
                // = 300 and Q = 500, U is 200 and V below is 0.
                string CT21formulaU = "IF(OR(G###=\"1\",G###=\"x\",G###=\"X\",G###=TRUE),IF(T###-Q###<0,ABS(T###-Q###),0),0)";
                // Column V holds T - Q when T is at least Q and G is ticked. At most one of U and
                // V is non-zero, and both are 0 when T equals Q.
                string CT22formulaV = "IF(OR(G###=\"1\",G###=\"x\",G###=\"X\",G###=TRUE),IF(T###-Q###>=0,T###-Q###,0),0)";
                // The template row start is 1-based, which is why every comparison with the
                // 0-based idxRow below subtracts 1.
                int plDataStart = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;

                // Row and column numbers from the template are 1-based, while sheet cells are
                // 0-based, so one is subtracted throughout. A click in column G of a data row adds
                // or removes that row's T/U/V formulas.
                if (idxRow >= plDataStart - 1 && idxCol == odrColG - 1)
                {
                    // The checkbox's current value decides whether the row gets live formulas or
                    // fixed zeros in T, U and V.
                    bool flag = ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value);
                    if (flag)
                    {
                        // "###" is replaced with the 1-based sheet row. Clicking 0-based row 24
                        // writes formulas that point at row 25, for example "T25".
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("T") - 1].Formula = CT20formulaT.Replace("###", (idxRow + 1).ToString());
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("U") - 1].Formula = CT21formulaU.Replace("###", (idxRow + 1).ToString());
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("V") - 1].Formula = CT22formulaV.Replace("###", (idxRow + 1).ToString());
                    }
                    else
                    {
                        // The formulas must be reset before the zeros are written. Otherwise a
                        // formula would recalculate and overwrite the zeros.
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("T") - 1].ResetFormula();
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("V") - 1].ResetFormula();
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("T") - 1].Value = 0;
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("U") - 1].Value = 0;
                        sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("V") - 1].Value = 0;
                    }
                }
                // Clicking S only changes locks. Formulas or values already in T, U and V stay as
                // they are.
                if (idxRow >= plDataStart - 1)
                {
                    // Column S decides whether T/U/V are typed by hand (unlocked) or stay locked.
                    // SetActiveCell then keeps the focus on the clicked checkbox.
                    if (idxCol == colS - 1)
                    {
                        bool flag = ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value);
                        if (flag)
                        {
                            sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                            sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                            sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        }
                        else
                        {
                            sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                            sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                            sView.Cells[idxRow, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        }
                        sView.SetActiveCell(idxRow, idxCol);
                    }
                }

                // The "select rows" button. Option 1 ticks column G on every row, option 2 clears
                // every row, and option 3 ticks only the 1-based range the user entered.
                if (idxRow == iRowSelect - 1 && idxCol == odrColG - 1)
                {
                    // Hop thoai thong tin in
                    frmThongTinIn f = new frmThongTinIn();
                    // GetOptions returns the chosen option, and GetStart and GetEnd return the
                    // typed range as text. The range is used only by option 3.
                    f.ShowDialog();
                    int iOption = f.GetOptions();
                    string strStart = f.GetStart();
                    string strEnd = f.GetEnd();
                    // Recalculation and layout are paused while whole columns are written in one
                    // SetArray call. The catch block turns both back on if the writing fails.
                    winFpSpread.SuspendLayout();
                    // Automatic calculation is switched off here and turned back on once the
                    // columns have been written.
                    sView.AutoCalculation = false;
                    // Each table on the sheet gets its own column G array, sized to its row count
                    // and written from its first data row. An option other than 1, 2 or 3 writes
                    // nothing.
                    for (int j = 0; j < Sheet.Tables.Count; j++)
                    {
                        HTKKCMCTableInfo tbl = Sheet.Tables[j];
                        HTKKCMCDataLocation loc = tbl.Location;
                        int plTblStart = loc.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> lstRowValues = tbl.RowsValues;
                        if (iOption == 1)
                        {
                            // A one-column array lets SetArray fill the whole G range in one call
                            // instead of setting each row's cell separately.
                            object[,] chktemp = new object[lstRowValues.Count, 1];
                            for (int i = 0; i < lstRowValues.Count; i++)
                                chktemp[i, 0] = true;
                            sView.SetArray(plTblStart - 1, odrColG - 1, chktemp);
                        }
                        else if (iOption == 2)
                        {
                            object[,] chktemp = new object[lstRowValues.Count, 1];
                            for (int i = 0; i < lstRowValues.Count; i++)
                                chktemp[i, 0] = false;
                            sView.SetArray(plTblStart - 1, odrColG - 1, chktemp);

                        }
                        else if (iOption == 3)
                        {
                            // ConvertToInt falls back to its default of 0. A start of 0 is lifted
                            // to 1 by the clamp below, while an end of 0 leaves every row unticked
                            // because no index satisfies i <= -1.
                            int iStart = ConvertHelpers.ConvertToInt(strStart, 0);
                            int iEnd = ConvertHelpers.ConvertToInt(strEnd, 0);
                            // A start below 1 is clamped to 1, and an end past the last row is
                            // clamped to the row count. With 40 rows and the range 0 to 100, every
                            // row from 1 to 40 is ticked. An end below the start ticks nothing.
                            if (iStart < 1) iStart = 1;

                            if (ConvertHelpers.ConvertToInt(iEnd, 0) > lstRowValues.Count)
                                iEnd = lstRowValues.Count;
                            // Example with 40 rows and the range 5 to 8: indexes 4 to 7 are true,
                            // so sheet rows 5 to 8 of the table are ticked and the rest are
                            // cleared.
                            object[,] chktemp = new object[lstRowValues.Count, 1];
                            for (int i = 0; i < lstRowValues.Count; i++)
                            {
                                if (i >= iStart - 1 && i <= iEnd - 1)
                                    chktemp[i, 0] = true;
                                else
                                    chktemp[i, 0] = false;
                            }
                            sView.SetArray(plTblStart - 1, odrColG - 1, chktemp);
                        }
                    }
                    // Calculation resumes only after every table has been written, so the formulas
                    // that read column G recalculate with all rows already set.
                    sView.AutoCalculation = true;
                    winFpSpread.ResumeLayout(true);
                }

                if (idxRow == iRowPercent - 1 && idxCol == odrColH - 1) // sắp xếp theo cột H
                {
                    // Sorts the whole data block, from the first template column through column
                    // BK, so that the hidden helper columns move with their rows. The sort key is
                    // template cell 4.
                    winFpSpread.Sheets[1].SortRange(Sheet.Tables[0].Location.DataLocationTemplateRowStart - 1,
                           Sheet.Tables[0].RowsInfo.Cells[0].CellTemplate.ColIndex - 1,
                           Sheet.Tables[0].RowsValues.Count,
                           HTKKFile.ColumnLettersToIndex("BK") - 1, true,
                           new SortInfo[] { new SortInfo(Sheet.Tables[0].RowsInfo.Cells[4].CellTemplate.ColIndex - 1, isGiamDan) });
                    // isGiamDan is passed as the ascending flag and flipped after every sort, so
                    // repeated clicks alternate the order. The flag is shared by all sort buttons
                    // on sheets 1 and 2.
                    isGiamDan = !isGiamDan;
                }
                else if (idxRow == iRowSum - 1 && idxCol == odrColD - 1) // sắp xếp theo cột D
                {
                    // Same block and row count as the H sort, keyed on the first template column,
                    // which is also the block's left edge.
                    winFpSpread.Sheets[1].SortRange(Sheet.Tables[0].Location.DataLocationTemplateRowStart - 1,
                          Sheet.Tables[0].RowsInfo.Cells[0].CellTemplate.ColIndex - 1,
                          Sheet.Tables[0].RowsValues.Count,
                          HTKKFile.ColumnLettersToIndex("BK") - 1, true,
                          new SortInfo[] { new SortInfo(Sheet.Tables[0].RowsInfo.Cells[0].CellTemplate.ColIndex - 1, isGiamDan) });
                    isGiamDan = !isGiamDan;
                }
                else if (idxRow == iRowSum - 1 && idxCol == odrColQ - 1) // sắp xếp theo cột Q
                {
                    // Same range again, keyed on the column of template cell 13. All three sorts
                    // use the template's row count, so rows past that count are not moved.
                    winFpSpread.Sheets[1].SortRange(Sheet.Tables[0].Location.DataLocationTemplateRowStart - 1,
                        Sheet.Tables[0].RowsInfo.Cells[0].CellTemplate.ColIndex - 1,
                        Sheet.Tables[0].RowsValues.Count,
                        HTKKFile.ColumnLettersToIndex("BK") - 1, true,
                        new SortInfo[] { new SortInfo(Sheet.Tables[0].RowsInfo.Cells[13].CellTemplate.ColIndex - 1, isGiamDan) });
                    isGiamDan = !isGiamDan;
                }

                // Ticking the box in B15 asks for confirmation with message 0523. If the user
                // declines, the box is set back to "FALSE".
                if (idxRow == 14 && idxCol == odrColB - 1) // tích chọn ô cột B
                {
                    // Sheet cell B15 is 0-based row 14. Only ticking it asks for confirmation;
                    // unticking does nothing.
                    bool flagC = ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value);
                    if (flagC)
                    {
                        // Only the form's Yes property is read after the dialog closes. Any answer
                        // other than Yes resets the box.
                        frmMessage f = new frmMessage("0523", "2", "", "Thông báo");
                        f.ShowDialog();
                        if (!f.Yes)
                        {
                            // The box is reset with the text "FALSE", not the bool false.
                            // ConvertToBool is what reads it back at the top of this block.
                            sView.Cells[idxRow, idxCol].Value = "FALSE";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Restores calculation and layout in case the exception happened in the middle of
                // the selection block.
                winFpSpread.Sheets[1].AutoCalculation = true;
                winFpSpread.ResumeLayout(true);
                throw ex;
            }
            
        }
        #endregion

        #region Sheet[2]
        /**
         * Bắt sự kiện click trên button
         * ButtonClick_[index] thì index = vị trí sheet
         */
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Every click on list 2 runs the whole handler: the template button, the column F
            // formula rebuild, the CT24 refresh on the cover and, for the header cells, the sorts.
            try
            {
                // Button mở bảng kê mẫu
                if (idxRow == 1 && idxCol == 2)
                {
                    // Here the template button is the 0-based cell at row 1, column 2 (sheet cell
                    // C2), where AutoBindData_2 places the flat blue button.
                    ShowBangKe("Bang_Ke_05_2_QTT.xls");
                }
                // sView is the cover sheet (index 0), not the list. The list is sCt18_22 (index
                // 2).
                SheetView sView = winFpSpread.Sheets[0];
                SheetView sCt18_22 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[2];
                // These locals hide the class fields of the same names with the same values.
                int odrColC = HTKKFile.ColumnLettersToIndex("C");
                int odrColG = HTKKFile.ColumnLettersToIndex("G");
                int odrColK = HTKKFile.ColumnLettersToIndex("K");
                // 1-based header rows: 17 holds the C sort button and 18 the G and K sort buttons,
                // which AutoBindData_2 builds at 0-based rows 16 and 17.
                int iRowSum = 17;
                int iRowPercent = 18;
                int odrColF = HTKKFile.ColumnLettersToIndex("F");

                // This K formula is not floored at 0. When F is ticked it gives (G - J) * 0.2 - M,
                // otherwise (G - J) * 0.1 - M, rounded. With G = 1,000,000, J = 0, M = 300,000 and
                // F unticked it gives -200,000.
                String CT18formula = "IF(OR(F###=\"1\",F###=\"x\",F###=\"X\",F###=TRUE),ROUND((G###-J###)*0.2- M###,0),ROUND((G###-J###)*0.1 - M###,0))";
                if (idxCol == odrColF - 1)
                {
                    // Any click in column F rebuilds that row's M and K formulas from the 1-based
                    // row number. The active cell then moves one row up.
                    sCt18_22.Cells[idxRow, odrColM - 1].Formula = CT17formula.Replace("###", (idxRow + 1).ToString());
                    sCt18_22.Cells[idxRow, odrColK - 1].Formula = CT18formula.Replace("###", (idxRow + 1).ToString());
                    sCt18_22.SetActiveCell(idxRow - 1, idxCol);
                }
                // CT24 on the cover is refreshed from its summary cell on every click on this
                // sheet, whichever cell was clicked.
                sView.Cells[CellID_Ct24[1], CellID_Ct24[0]].Value = sView.Cells[CellID_Ct24_PL[1], CellID_Ct24_PL[0]].Value;


                // Sorts the list by the text in column C with an in-place pairwise swap, comparing
                // each row with every row below it. This takes O(n²) comparisons, and each swap
                // exchanges the text of every template column in the two rows.
                if (idxRow == iRowSum - 1 && idxCol == odrColC - 1)
                {
                    // Each table is sorted on its own rows, starting at plTblStart. i and k are
                    // 0-based offsets within the table, added to the 1-based start and reduced by
                    // 1 to reach sheet rows.
                    for (int j = 0; j < Sheet.Tables.Count; j++)
                    {
                        HTKKCMCTableInfo tbl = Sheet.Tables[j];
                        HTKKCMCDataLocation loc = tbl.Location;
                        int plTblStart = loc.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> lstRowValues = tbl.RowsValues;
                        // For n rows the nested loops compare n * (n - 1) / 2 pairs. With 100 rows
                        // that is 4,950 comparisons, each of which may swap every template column.
                        for (int i = 0; i < lstRowValues.Count; i++)
                        {
                            for (int k = i + 1; k < lstRowValues.Count; k++)
                            {
                                if (isGiamDan == true)
                                {
                                    // Uses culture-sensitive string comparison of the displayed
                                    // text, not a numeric order. When isGiamDan is true, a smaller
                                    // row i is swapped below, so larger text ends up first.
                                    if (string.Compare(sCt18_22.Cells[plTblStart + i - 1, odrColC - 1].Text, sCt18_22.Cells[plTblStart + k - 1, odrColC - 1].Text) < 0)
                                    {
                                        // Every template column of the two rows is swapped, so
                                        // each row's cells stay together after it moves.
                                        for (int c = 0; c < tbl.RowsInfo.Cells.Count; c++)
                                        {
                                            HTKKCMCCellBasicInfo cMeta = tbl.RowsInfo.Cells[c].CellTemplate;
                                            // Only unlocked cells with no formula take part in the
                                            // formula clear. Both rows get an empty formula before
                                            // their text is swapped.
                                            if (HTKKFormater.isNullString(sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula) && !sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Locked)
                                            {
                                                sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula = "";
                                                sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Formula = "";
                                            }
                                            // Text is swapped, so what moves is each cell's
                                            // displayed string rather than its underlying value
                                            // object.
                                            string temp = sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Text;
                                            sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Text = sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Text;
                                            sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Text = temp;
                                        }
                                    }
                                }
                                else
                                {
                                    // With isGiamDan false the test is reversed, so smaller text
                                    // moves to the top.
                                    if (string.Compare(sCt18_22.Cells[plTblStart + i - 1, odrColC - 1].Text, sCt18_22.Cells[plTblStart + k - 1, odrColC - 1].Text) > 0)
                                    {
                                        for (int c = 0; c < tbl.RowsInfo.Cells.Count; c++)
                                        {
                                            HTKKCMCCellBasicInfo cMeta = tbl.RowsInfo.Cells[c].CellTemplate;
                                            if (HTKKFormater.isNullString(sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula) && !sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Locked)
                                            {
                                                sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula = "";
                                                sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Formula = "";
                                            }
                                            string temp = sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Text;
                                            sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Text = sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Text;
                                            sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Text = temp;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The direction flips once per click, after all tables have been sorted.
                    isGiamDan = !isGiamDan;
                    // Clicking this header row never meets the condition. idxRow here is always
                    // 16, and this line needs 21 or more, so the formulas are not rebuilt after a
                    // sort by C.
                    if (!(idxRow < 21))
                    {
                        sCt18_22.Cells[idxRow, odrColM - 1].Formula = CT17formula.Replace("###", idxRow.ToString());
                        sCt18_22.Cells[idxRow, odrColK - 1].Formula = CT18formula.Replace("###", idxRow.ToString());
                    }
                }

                // The G and K header buttons sort by the clicked column. newColId - 1 equals
                // idxCol, so the comparison reads that same column.
                if ((idxRow == iRowPercent - 1) && (idxCol == odrColG - 1 || idxCol == odrColK - 1))// sort G
                {
                    int newColId = idxCol + 1;
                    for (int j = 0; j < Sheet.Tables.Count; j++)
                    {
                        HTKKCMCTableInfo tbl = Sheet.Tables[j];
                        HTKKCMCDataLocation loc = tbl.Location;
                        int plTblStart = loc.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> lstRowValues = tbl.RowsValues;
                        for (int i = 0; i < lstRowValues.Count; i++)
                        {
                            // The K formula of every row is cleared before the sort. After this, K
                            // holds plain values that move with the rows.
                            sCt18_22.Cells[plTblStart + i - 1, odrColK - 1].Formula = "";

                            for (int k = i + 1; k < lstRowValues.Count; k++)
                            {
                                if (isGiamDan == true)
                                {
                                    // Values are compared as numbers from their displayed text.
                                    // Cell Value objects are swapped, not Text, so numeric types
                                    // are kept.
                                    if (ConvertHelpers.ConvertToDouble1(sCt18_22.Cells[plTblStart + i - 1, newColId - 1].Text) > ConvertHelpers.ConvertToDouble1(sCt18_22.Cells[plTblStart + k - 1, newColId - 1].Text))
                                    {
                                        for (int c = 0; c < tbl.RowsInfo.Cells.Count; c++)
                                        {
                                            HTKKCMCCellBasicInfo cMeta = tbl.RowsInfo.Cells[c].CellTemplate;
                                            if (HTKKFormater.isNullString(sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula) && !sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Locked)
                                            {
                                                sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula = "";
                                                sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Formula = "";
                                            }
                                            // Unlike the C sort, Value objects are swapped, so
                                            // numbers keep their numeric type when they move.
                                            object cellV = sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Value;
                                            sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Value = sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Value;
                                            sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Value = cellV;
                                        }
                                    }
                                }
                                else
                                {
                                    // Reversed test: with isGiamDan false, larger values move to
                                    // the top.
                                    if (ConvertHelpers.ConvertToDouble1(sCt18_22.Cells[plTblStart + i - 1, newColId - 1].Text) < ConvertHelpers.ConvertToDouble1(sCt18_22.Cells[plTblStart + k - 1, newColId - 1].Text))
                                    {
                                        for (int c = 0; c < tbl.RowsInfo.Cells.Count; c++)
                                        {
                                            HTKKCMCCellBasicInfo cMeta = tbl.RowsInfo.Cells[c].CellTemplate;
                                            if (HTKKFormater.isNullString(sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula) && !sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Locked)
                                            {
                                                sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Formula = "";
                                                sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Formula = "";
                                            }
                                            object cellV = sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Value;
                                            sCt18_22.Cells[plTblStart + k - 1, cMeta.ColIndex - 1].Value = sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Value;
                                            sCt18_22.Cells[plTblStart + i - 1, cMeta.ColIndex - 1].Value = cellV;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Flipped once per click after all tables, so the next G or K click reverses
                    // the order.
                    isGiamDan = !isGiamDan;
                }


            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Clear Data



        /**
         * Bắt sự kiện clear dữ liệu trên sheet
         * ClearData_[index] thì index trùng vị trí sheet
         */
        public void ClearData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // All three ClearData handlers run the same summary reset on the cover, whichever
            // sheet was cleared.
            try
            {
                resetCT22_TK(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // Errors are only logged here and never rethrown, so clearing a sheet does not
                // stop on a failed summary reset.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /**
        * Bắt sự kiện clear dữ liệu trên sheet
        * ClearData_[index] thì index = vị trí sheet trong file excel - 1
        */
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // List 1 clear: the same cover reset, with its errors only logged.
                resetCT22_TK(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /**
         * Bắt sự kiện clear dữ liệu trên sheet
         * ClearData_[index] thì index = vị trí sheet trong file excel - 1
         */
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // List 2 clear: the same cover reset.
                resetCT22_TK(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        #endregion

        #region Auto Build

        /**
       * Tự động điền dữ liệu
       */
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Runs after an Excel import and from UpdateFormula_1 and UpdateFormula_2. CT21 first
            // gets a fresh count that tests each entry against "" directly, whereas resetCT22_TK
            // counts with isNullString. The copies below then move the Q summaries onto the cover.
            try
            {
                // CT21
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("I_36")[1], GeneralFunctions.ArrayCellId("I_36")[0]].Value = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => p.RowValue[1] != "") + ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => p.RowValue[0] != "");
                // CT22
                SheetView sView0 = winFpSpread.Sheets[0];
                // Each cover indicator takes the value of its matching summary cell in column Q,
                // which is computed on the sheet. These copies are correct only after the sheet
                // has recalculated.
                sView0.Cells[CellID_Ct22[1], CellID_Ct22[0]].Value = sView0.Cells[CellID_Ct22_PL01[1], CellID_Ct22_PL01[0]].Value;
                // CT24 
                sView0.Cells[CellID_Ct24[1], CellID_Ct24[0]].Value = sView0.Cells[CellID_Ct24_PL[1], CellID_Ct24_PL[0]].Value;
                // CT26
                sView0.Cells[CellID_Ct26[1], CellID_Ct26[0]].Value = sView0.Cells[CellID_Ct26_PL[1], CellID_Ct26_PL[0]].Value;
                // CT29
                sView0.Cells[CellID_Ct29[1], CellID_Ct29[0]].Value = sView0.Cells[CellID_Ct29_PL[1], CellID_Ct29_PL[0]].Value;
                // CT30
                sView0.Cells[CellID_Ct30[1], CellID_Ct30[0]].Value = sView0.Cells[CellID_Ct30_PL[1], CellID_Ct30_PL[0]].Value;
                // CT32
                sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                // CT33
                sView0.Cells[CellID_Ct33[1], CellID_Ct33[0]].Value = sView0.Cells[CellID_Ct33_PL[1], CellID_Ct33_PL[0]].Value;
                // CT35
                sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].ResetFormula();
                // CT35's formula is removed before the copy, so the cover cell holds a fixed
                // number until the next refresh rewrites it. The other indicators here get their
                // value without a formula reset.
                sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion

		#region Sheet[1] - Bang_Ke_05_1_QTT.xls
        
        /// <summary>
        /// Validate dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,  Dictionary<int, int> levelWarning)
        {
            // Runs the four validators in order 0 to 3. Each seeds its own level from levelWarning
            // and colours its own tab, so one sheet's result does not change another's. An
            // exception in one stops the rest and is rethrown.
            try
            {
                //Xoa thong bao
                HTKKFile.deleteLogErrorBigData();
                // b is never changed, so this always returns true. The outcome is carried by cell
                // colours, tab colours and HTKKFile.ErrorMessage.
                bool b = true;
                // Kiểm tra validate phần chỉ tiêu
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // The list validators rely on values already on the sheets: Validate_1 reads cover
                // cell Q4 and the helper columns of list 1, and the others read their own helper
                // columns.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // With an error and more than 500 rows on any list, every process named
                // ProgressIndicatorTest is killed and layout is resumed, so that no progress
                // window stays open over the result.
                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage) && (ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count > 500 || ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues.Count > 500))
                {
                    winFpSpread.ResumeLayout();
                    // GetProcessesByName matches the name without the .exe extension, and Kill
                    // ends each match at once.
                    Process[] myProcesses = Process.GetProcessesByName("ProgressIndicatorTest");
                    foreach (Process myProcess in myProcesses)
                    {
                        myProcess.Kill();
                    }
                }


                // The caller receives true here in every case that does not throw.
                return b;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Range sheet main - cover
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];


                // Message texts are read from the sheet itself. Here it is cell E85 of the cover,
                // and the list validators read column E of the last sheet.
                string strErrMessageSingle = HTKKFile.GetMessage(sView, CellId_E85);

                // không gán giá trị mà lấy giá trị gán sặn, để giữ chế độ cũ
                int level = 0;
                // TryGetValue leaves level at 0 when the dictionary has no entry for sheet 0. A
                // stored value is kept as the starting level, so a level set before this call
                // keeps the tab pink even if the reason check passes.
                levelWarning.TryGetValue(0, out level);
                // The checkbox value is unboxed with a cast. A cell holding null makes the cast
                // throw, which is logged and rethrown.
                bool isChkQTKTN = (bool)sView.Cells[CellId_chkQTKTN[1], CellId_chkQTKTN[0]].Value;

                // Text is the displayed value, so a reason cell that shows an empty string counts
                // as missing.
                string strIdLyDo = sView.Cells[CellId_lyDo[1], CellId_lyDo[0]].Text;
                // A reason is required only while the part-year box is ticked. In every other case
                // any earlier highlight is removed.
                if (isChkQTKTN)
                {
                    if (string.IsNullOrEmpty(strIdLyDo))
                    {
                        sb.Append("Lỗi quyết toán không tròn năm: " + ((CellId_lyDo[1] + 1).ToString()) + "\n" + Environment.NewLine);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_lyDo[1], CellId_lyDo[0], strErrMessageSingle, 0);
                        // The error level outranks the warning level. Code in these validators
                        // sets the error level directly, but sets the warning level only when no
                        // error is recorded, so a level never goes back down.
                        level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_lyDo[1], CellId_lyDo[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_lyDo[1], CellId_lyDo[0], false);
                }


                // The tab colour sums up the sheet: pink for any error, yellow for warnings only,
                // white otherwise.
                if (level == (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == (int)HTKKEnum.LEVEL.CANH_BAO)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate bảng kê sheet 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Thông báo lỗi
                string strCT5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Messages are read from column E of the last sheet by 0-based row. strCT9 comes
                // from row 25, sheet cell E26. Changing the message sheet's layout changes which
                // text every check shows.
                string strCT9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT18 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT14 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT25 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[50, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT30 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[56, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[66, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[67, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt51 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[79, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt55 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[83, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt63 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[92, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt64 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[93, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCtMstNNT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt66 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt67 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[97, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt98 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[128, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt94 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[124, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt95 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[125, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // List 1. Cells are coloured here, while values for most checks come from the
                // template rows.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];

                // The missing-name message comes from cell E21 of list 1 itself, not from the
                // message sheet.
                string strErrMessage = HTKKFile.GetMessage(sView, CellId_E21);

                int level = 0;
                // Seeded from the caller for sheet 1, with the same rule as Validate_0.
                levelWarning.TryGetValue(1, out level);

                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tblBangKe = Sheet.Tables[0];
                // Cells[n] are positions in the template row layout, not sheet columns.
                // RowValue[n] in the checks below uses the same positions.
                int sView_rowStart = tblBangKe.Location.DataLocationTemplateRowStart - 1;
                // Template ColIndex values are 1-based, so each sheet column here has 1
                // subtracted. The Cells[n] position matches RowValue[n] in the row checks.
                int colHoTen = tblBangKe.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int colMst = tblBangKe.RowsInfo.Cells[2].CellTemplate.ColIndex - 1;
                int colCmt = tblBangKe.RowsInfo.Cells[3].CellTemplate.ColIndex - 1;
                int colCoMst = tblBangKe.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int colSoHd = tblBangKe.RowsInfo.Cells[6].CellTemplate.ColIndex - 1;
                int colMauSoHd = tblBangKe.RowsInfo.Cells[7].CellTemplate.ColIndex - 1;
                int colTyLe = tblBangKe.RowsInfo.Cells[8].CellTemplate.ColIndex - 1;
                int colCheckBox = tblBangKe.RowsInfo.Cells[9].CellTemplate.ColIndex - 1;
                int colTienThueGTGT = tblBangKe.RowsInfo.Cells[12].CellTemplate.ColIndex - 1;
                int colMaHH = tblBangKe.RowsInfo.Cells[14].CellTemplate.ColIndex - 1;
                int colLoaiHH = tblBangKe.RowsInfo.Cells[15].CellTemplate.ColIndex - 1;
                // colBatBuocMst is never coloured. It only feeds the isBatBuocMst flag in the tax
                // code check.
                int colBatBuocMst = tblBangKe.RowsInfo.Cells[16].CellTemplate.ColIndex - 1;
                int colMaHhSub = tblBangKe.RowsInfo.Cells[18].CellTemplate.ColIndex - 1;
                int colTenHhSub = tblBangKe.RowsInfo.Cells[19].CellTemplate.ColIndex - 1;

                // TuThang is split on '/', and its first part is parsed with int.Parse, which
                // throws on text that is not a whole number. The year comes from Nam, with a
                // default of 0.
                string[] fromMonth = PeriodInfo.TuThang.Split('/');
                int iMonth = int.Parse(fromMonth[0]);
                int iYear = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);

                string strMST = TTinChung.mst;
                // The second code to compare against is read from the list header with a default
                // of "0". The isNullString test below decides whether it takes part.
                string strMST_NH = GeneralFunctions.GetValueCustom(sView, 13, HTKKFile.ColumnLettersToIndex("E"), "0");
                string strCheck = "";

                // At most 100,000 rows are checked. Rows beyond that keep whatever highlight they
                // already had.
                int iCnt = tblBangKe.RowsValues.Count;
                int limit = 100000;
                int count1 = 0;
                if (iCnt < limit)
                    count1 = iCnt;
                else
                    count1 = limit;

                // loops is the smaller of the row count and the limit: 250 rows give 250 passes,
                // and 120,000 rows give 100,000.
                int loops = count1;
                if (loops > 0)
                {
                    for (int i = 0; i < loops; i++)
                    {
                        // Earlier highlights on each row are cleared before it is checked again.
                        // Otherwise a corrected value would stay coloured.
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colHoTen, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colMst, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colCoMst, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colCmt, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colSoHd, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colMauSoHd, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colTyLe, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colCheckBox, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colTienThueGTGT, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colMaHH, false);
                        HTKKFile.RemoveValidate(sView, sView_rowStart + i, colLoaiHH, false);
                        HTKKFile.RemoveValidateBackGround(sView, sView_rowStart + i, colMaHhSub);
                        HTKKFile.RemoveValidateBackGround(sView, sView_rowStart + i, colTenHhSub);

                        // The row values come from the template data, not from the cells, so
                        // checks on arrARowValue see the stored strings while checks on Cells see
                        // the current display.
                        string[] arrARowValue = tblBangKe.RowsValues[i].RowValue.ToArray();

                        // A first row that the template says need not be validated (effectively a
                        // blank starter row) is skipped. This applies only at i == 0, so blank
                        // rows later in the list are still checked.
                        if (i == 0 && !GeneralFunctions.HaveToValidateRow(tblBangKe.RowsInfo, arrARowValue))
                        {
                            continue;
                        }

                        // Họ tên
                        if (string.IsNullOrEmpty(arrARowValue[1]))
                        {
                            // The text added to sb stays inside this method. What the user sees is
                            // the pink cell with strErrMessage and the tab colour.
                            sb.Append("Lỗi Họ tên tại dòng số " + (i + 1).ToString() + "\n" + Environment.NewLine);
                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colHoTen, strErrMessage, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, sView_rowStart + i, colHoTen, false);

                        // Both flags are read from the sheet cells, not from RowValue, so they
                        // follow the current checkbox state.
                        bool isCoMst = ConvertHelpers.ConvertToBool(sView.Cells[sView_rowStart + i, colCoMst].Value);
                        bool isBatBuocMst = ConvertHelpers.ConvertToBool(sView.Cells[sView_rowStart + i, colBatBuocMst].Value);
                        // When the "has tax code" flag is set, the tax code itself must be filled
                        // in. Without the flag, either a tax code or an ID number will do, unless
                        // column BatBuocMst demands the tax code.
                        if (isCoMst)
                        {
                            // Trim makes a code made only of spaces count as empty.
                            if (string.IsNullOrEmpty(arrARowValue[2].Trim()))
                            {
                                sb.Append("Lỗi MST không được để trống: " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCT18, i + 1);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colCoMst, strCT25, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        else
                        {
                            // The ID at position 3 is not trimmed here, so an ID made only of
                            // spaces counts as present, and the space check further down then
                            // flags it.
                            if (string.IsNullOrEmpty(arrARowValue[2].Trim()) && string.IsNullOrEmpty(arrARowValue[3]))
                            {
                                sb.Append("Lỗi MST không được để trống: " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCT18, i + 1);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colCmt, strCT18, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else if (string.IsNullOrEmpty(arrARowValue[2].Trim()) && isBatBuocMst)
                            {
                                // Reached only when an ID is present but no tax code, and
                                // BatBuocMst demands the code. This case shows strCT10 instead of
                                // strCT18.
                                sb.Append("Lỗi MST không được để trống: " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCT10, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // Độ dài masothue ~10/12
                        if (arrARowValue[2].Trim().Length > 0)
                        {
                            // Only 10- or 12-character codes reach the structure check. Any other
                            // non-empty length is flagged with the same message.
                            if (arrARowValue[2].Trim().Length == 10 || arrARowValue[2].Trim().Length == 12)
                            {
                                // Only codes that pass CheckMaSoThueCCCD go on to the own-code,
                                // second-code and duplicate checks.
                                if (!ValidateBase.CheckMaSoThueCCCD(arrARowValue[2].Trim()))
                                {
                                    sb.Append("Lỗi sai cấu trúc MST: " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                    HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCT5, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                {
                                    // MST trùng MST người nộp thuế
                                    if (strMST.Equals(arrARowValue[2].Trim()))
                                    {
                                        // At most one of three checks applies, in this order: the
                                        // declarant's own code, then the second code from the list
                                        // header, then duplicates within the list.
                                        HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCtMstNNT, 0);
                                        level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                    }
                                    else if (!HTKKFormater.isNullString(strMST_NH) && strMST_NH.Equals(arrARowValue[2].Trim()))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCt66, i + 1);
                                        level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                    }
                                    else
                                    {
                                        // check trùng theo MST 
                                        int iTrungMst = tblBangKe.RowsValues.Count(p => p.RowValue[2].Equals(arrARowValue[2].Trim()));
                                        // The count compares the trimmed code with the stored
                                        // values and includes the row itself, so a result above 1
                                        // means another row holds it. All rows count, even those
                                        // past the 100,000 validated.
                                        if (iTrungMst > 1)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), i + 1);
                                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A non-empty code of any other length, for example 11 characters,
                                // gets the same structure message as a code that fails
                                // CheckMaSoThueCCCD.
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMst, strCT5, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // Check CMT/Hộ chiếu
                        if (!string.IsNullOrEmpty(arrARowValue[3]))
                        {

                            // An ID with any space is an error. Duplicate IDs only give a yellow
                            // warning, unlike duplicate tax codes, which are pink.
                            if (arrARowValue[3].Contains(" "))
                            {
                                // Any space, even inside the ID, gives this error, and the
                                // duplicate count is then skipped for this row.
                                sb.Append("Lỗi CMT/Hộ chiếu : " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colCmt, strCT9, i + 1);

                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else
                            {
                                // check trùng theo CMND
                                int iTrungCMT = tblBangKe.RowsValues.Count(p => p.RowValue[3].Equals(arrARowValue[3]));
                                // The count includes this row. Two rows both holding the same ID
                                // each get 2 and each get the yellow warning.
                                if (iTrungCMT > 1)
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sView, sView_rowStart + i, colCmt, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                                    // A warning raises the level only when no error has been
                                    // recorded for the sheet yet.
                                    if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                                }
                            }
                        }
                        // Tỷ lệ không quá 100
                        if (!String.IsNullOrEmpty(arrARowValue[8]))
                        {
                            // A rate that cannot be parsed becomes 0 and passes. Only a parsed
                            // whole number above 100 is flagged.
                            if (ConvertHelpers.ConvertToInt(arrARowValue[8], 0) > 100)
                            {
                                // "150" gives 150 and is flagged, while "100" passes because the
                                // test is strictly greater than 100.
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colTyLe, strCt98, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // iCheck counts how many of the two single checks below ended in their
                        // plain pass branch. Only when both did (iCheck = 2) is the combined BK
                        // check run. For a period from August 2018 on, the first check never
                        // increments, so BK is skipped.
                        int iCheck = 0;
                        // AJ, BH, BK, AL, BC and BB are helper columns whose formulas put "1" when
                        // their rule fails. The code reads their displayed text, so the sheet must
                        // have recalculated first.
                        strCheck = sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("AJ") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            sb.Append("Lỗi ct12 < ct11 : " + (i + 1).ToString() + "\n" + Environment.NewLine);

                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colSoHd, strCT13, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else if (iYear > 2018 || (iYear == 2018 && iMonth >= 8))
                        {
                            string str_SoHD = (sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("I") - 1].Value).ToString();
                            if (ConvertHelpers.ConvertToDouble(str_SoHD) > 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colSoHd, strCt95, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, sView_rowStart + i, colSoHd, false);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, sView_rowStart + i, colSoHd, false);
                            iCheck++;
                        }

                        // BH is the helper for the second invoice value. A pass here adds one to
                        // iCheck.
                        strCheck = sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("BH") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            sb.Append("Lỗi ct13 < ct11 : " + (i + 1).ToString() + "\n" + Environment.NewLine);

                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMauSoHd, strCt39, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, sView_rowStart + i, colMauSoHd, false);
                            iCheck++;
                        }
                        // Validate CT12 + TC13 <= CT11
                        if (iCheck > 1)
                        {
                            // BK flags the combined rule. A failure marks both invoice cells, and
                            // only the first gets the row number.
                            strCheck = sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("BK") - 1].Text;
                            if (strCheck.Trim().Equals("1"))
                            {
                                sb.Append("Lỗi ct12 + ct13 <= ct11 : " + (i + 1).ToString() + "\n" + Environment.NewLine);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colSoHd, strCt51, i + 1);
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMauSoHd, strCt51, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, sView_rowStart + i, colSoHd, false);
                                HTKKFile.RemoveValidate(sView, sView_rowStart + i, colMauSoHd, false);
                            }
                        }

                        // The ceiling is 1,000,000 per month of the period, read from Q4 of the
                        // cover. For 12 months it is 12,000,000, and for 10 months 10,000,000.
                        double divisor2 = 1000000 * ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[0].Cells[3, HTKKFile.ColumnLettersToIndex("Q") - 1].Value);
                        // The test is strictly greater. With 10 months in the period, 10,000,001
                        // is flagged and 10,000,000 passes.
                        if (ConvertHelpers.ConvertToDouble(arrARowValue[12]) > divisor2)
                        {
                            sb.Append("Lỗi ct18 : " + (i + 1).ToString() + "\n" + Environment.NewLine);

                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colTienThueGTGT, strCt40, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, sView_rowStart + i, colTienThueGTGT, false);
                        }

                        // AL is read before the empty test, but it is used only when a code is
                        // present.
                        strCheck = sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("AL") - 1].Text;
                        // An empty code is an error. A code the AL helper flags only gives a
                        // warning.
                        if (arrARowValue[14].Trim().Equals(""))
                        {
                            // The same strCt55 message covers an empty code here and an empty type
                            // below.
                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMaHH, strCt55, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;

                        }
                        else
                        {
                            if (strCheck.Trim().Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, sView_rowStart + i, colMaHH, strCT14);
                                if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, sView_rowStart + i, colMaHH, false);
                            }
                        }

                        // BC is the helper for the type column and is consulted only before the
                        // cut-off.
                        strCheck = sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("BC") - 1].Text;
                        if (arrARowValue[15].Trim().Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colLoaiHH, strCt55, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            // From August 2018 on, BC is not consulted. Column R must be 0
                            // instead, which AutoBindData_1 fixes at "0" for these periods.
                            if (iYear > 2018 || (iYear == 2018 && iMonth >= 8))
                            {
                                string str_DThu = ((sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("R") - 1].Value).ToString());
                                if (ConvertHelpers.ConvertToDouble(str_DThu) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colLoaiHH, strCt94, 0);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                    HTKKFile.RemoveValidate(sView, sView_rowStart + i, colLoaiHH, false);
                            }
                            else if (strCheck.Trim().Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, sView_rowStart + i, colLoaiHH, strCt63);
                                if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, sView_rowStart + i, colLoaiHH, false);
                            }
                        }


                        // Lỗi trùng cặp
                        string maHhSub = arrARowValue[18];
                        string tenHhSub = arrARowValue[19];

                        // Zeros are trimmed from both ends before testing, so "0" or "000" counts
                        // as empty. Both codes being present at once is an error.
                        if (!maHhSub.Trim(new char[] { '0' }).Equals("") && !tenHhSub.Trim(new char[] { '0' }).Equals(""))
                        {
                            // Example: "0100" and "05" trim to "1" and "5", so a row holding both
                            // is flagged. Both cells get the same message.
                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colMaHhSub, strCt67, i + 1);
                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colTenHhSub, strCt67, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            // These two columns are always cleared with RemoveValidateBackGround,
                            // both at the top of the row and here.
                            HTKKFile.RemoveValidateBackGround(sView, sView_rowStart + i, colMaHhSub);
                            HTKKFile.RemoveValidateBackGround(sView, sView_rowStart + i, colTenHhSub);
                        }

                        // BB is the helper for the checkbox column. When it flags, the
                        // rate-and-value rule below is not checked.
                        strCheck = sView.Cells[sView_rowStart + i, HTKKFile.ColumnLettersToIndex("BB") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colCheckBox, strCT30, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            // A positive rate in position 8 needs a positive value in position 9.
                            // Anything that fails to parse is read as 0.
                            if (ConvertHelpers.ConvertToDouble(arrARowValue[8]) > 0 && ConvertHelpers.ConvertToDouble(arrARowValue[9]) <= 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, sView_rowStart + i, colCheckBox, strCt64, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, sView_rowStart + i, colCheckBox, false);
                            }
                        }

                        // MST đã có trên bảng kê sheet 2
                        if (isCoMst && !string.IsNullOrEmpty(arrARowValue[2].Trim()))
                        {
                            // List 2 keeps its tax code at position 1. The cell turns yellow only
                            // if no earlier check in this row has already made it pink, so the
                            // error message stays.
                            int iTrungBangKe2 = ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => p.RowValue[1].Equals(arrARowValue[2].Trim()));
                            if (iTrungBangKe2 >= 1 && sView.Cells[sView_rowStart + i, colMst].BackColor != Color.Pink)
                            {
                                HTKKFile.SetNodeBackGroundYellow(sView, sView_rowStart + i, colMst, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")));
                                if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                            }
                        }
                    }
                }

                // CHỈ TIÊU DIỀU KIỆN => ĐỎ, CẢNH BÁO => VÀNG
                if (level == (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == (int)HTKKEnum.LEVEL.CANH_BAO)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

		#region Sheet[2] - Bang_Ke_05_2_QTT.xls
        /// <summary>
        /// Checks list 2 row by row and colours faulty cells and the tab. The rules are the same
        /// pattern as Validate_1.
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Thông báo lỗi
                string strCT21 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT23 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT25 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT26 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[42, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT28 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[69, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt53 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[81, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt62 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[91, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt22 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt66 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // Rows 126 and 127 hold the messages used only by the checks for periods from
                // August 2018 on.
                string strCt127 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[126, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt128 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[127, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string strCheck = "";

                // List 2. Its checks follow the same pink and yellow rules as list 1, with
                // different positions and helper columns.
                FarPoint.Win.Spread.SheetView sCt = winFpSpread.Sheets[2];

                int level = 0;
                levelWarning.TryGetValue(2, out level);

                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[2];
                HTKKCMCTableInfo tbl = Sheet.Tables[0];
                // plTblStartTD1 is the 0-based sheet row of the first data row. Each row i is
                // plTblStartTD1 + i.
                int plTblStartTD1 = tbl.Location.DataLocationTemplateRowStart - 1;
                int td1colStt = tbl.RowsInfo.Cells[0].CellTemplate.ColIndex - 1;
                int td1colMst = tbl.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int td1colCmt = tbl.RowsInfo.Cells[2].CellTemplate.ColIndex - 1;
                int td1colKyHieuHd = tbl.RowsInfo.Cells[5].CellTemplate.ColIndex - 1;
                int td1colSoHd = tbl.RowsInfo.Cells[6].CellTemplate.ColIndex - 1;
                int td1colNgayHd = tbl.RowsInfo.Cells[7].CellTemplate.ColIndex - 1;
                int td1colThueGTGTKhauTru = tbl.RowsInfo.Cells[8].CellTemplate.ColIndex - 1;
                int td1colThuePhaiNop = tbl.RowsInfo.Cells[9].CellTemplate.ColIndex - 1;
                int td1colThueGTGTDuocKhauTru = tbl.RowsInfo.Cells[10].CellTemplate.ColIndex - 1;
                string td1strMST = TTinChung.mst;
                // Sheet 2 reads its second code from D13, while sheets 1 and 3 read it from E14.
                // The default "0" means no code.
                string td1strMST_NH = GeneralFunctions.GetValueCustom(sCt, 12, HTKKFile.ColumnLettersToIndex("D"), "0");

                // The month is parsed with ConvertToInt and a default of 0, not with int.Parse as
                // in Validate_1. A month that cannot be read becomes 0 instead of throwing.
                int td1iYear = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                string[] td1fromMonth = PeriodInfo.TuThang.Split('/');
                int td1iMonth = ConvertHelpers.ConvertToInt(td1fromMonth[0], 0);

                // Data rows
                int td1iCnt = tbl.RowsValues.Count;
                // Same 100,000-row cap as the other list validators.
                int limit = 100000;
                int count1 = 0;
                if (td1iCnt < limit)
                    count1 = td1iCnt;
                else
                    count1 = limit;

                int td1iLoops = count1;
                if (td1iLoops > 0)
                {
                    for (int i = 0; i < td1iLoops; i++)
                    {
                        // Values come from the template data. Helper columns and the post-cut-off
                        // cells are read from the sheet.
                        string[] td1arrARowValue = tbl.RowsValues[i].RowValue.ToArray();

                        // Unlike sheets 1 and 3, this sheet clears highlights only on a skipped
                        // first row. Other cells are cleared one by one just before their own
                        // check.
                        if (i == 0 && !GeneralFunctions.HaveToValidateRow(tbl.RowsInfo, td1arrARowValue))
                        {
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colStt, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colMst, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colCmt, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colKyHieuHd, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colSoHd, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colNgayHd, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThueGTGTKhauTru, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThuePhaiNop, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThueGTGTDuocKhauTru, false);
                            continue;
                        }

                        if (string.IsNullOrEmpty(td1arrARowValue[0]))
                        {
                            // Position 0 is the first template column, and an empty value there is
                            // an error on every checked row.
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colStt, strCT21, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colStt, false);

                        // The MST highlight is cleared first. Then the AC helper can add a
                        // warning, which a later pink error on the same cell may replace.
                        HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colMst, false);
                        // AC is a helper column that gives "1" for a code that needs the
                        // cross-list warning.
                        strCheck = sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("AC") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sCt, plTblStartTD1 + i, td1colMst, HTKKFile.GetMessage(sCt, GeneralFunctions.ArrayCellId("E_47")));
                            if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                        }

                        // Mst ~ 10 or 12
                        if (td1arrARowValue[1].Trim().Length > 0)
                        {
                            // Only 10- or 12-character codes reach the structure check. Other
                            // non-empty lengths get strCT22.
                            if (td1arrARowValue[1].Trim().Length == 10 || td1arrARowValue[1].Trim().Length == 12)
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(td1arrARowValue[1].Trim()))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colMst, strCt22, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                {
                                    // Own code first, then the header's second code, then the
                                    // duplicate and list 1 checks, which apply only when neither
                                    // matched.
                                    if (td1strMST.Equals(td1arrARowValue[1].Trim()))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colMst, strCT23, 0);
                                        level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                    }
                                    else if (!HTKKFormater.isNullString(td1strMST_NH) && td1strMST_NH.Equals(td1arrARowValue[1].Trim()))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colMst, strCt66, i + 1);
                                        level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                    }
                                    else
                                    {
                                        // The count includes this row. A result above 1 means
                                        // another row in list 2 repeats the code.
                                        int iTrungMst = tbl.RowsValues.Count(p => p.RowValue[1].Equals(td1arrARowValue[1].Trim()));
                                        if (iTrungMst > 1)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colMst, HTKKFile.GetMessage(sCt, GeneralFunctions.ArrayCellId("E_24")), i + 1);
                                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                        }

                                        // check trùng với bảng kê sheet 1
                                        int iTrung1030 = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => p.RowValue[1].Equals(td1arrARowValue[1].Trim()) && ConvertHelpers.ConvertToBool(p.RowValue[3]));
                                        // This counts list 1 rows whose position 1 equals the code
                                        // and whose position 3 converts to true. The yellow
                                        // warning is skipped when the cell is already pink.
                                        if (iTrung1030 >= 1 && sCt.Cells[plTblStartTD1 + i, td1colMst].BackColor != Color.Pink)
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sCt, plTblStartTD1 + i, td1colMst, HTKKFile.GetMessage(sCt, GeneralFunctions.ArrayCellId("E_47")));
                                            if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                                        }

                                    }
                                }
                            }
                            else
                            {
                                // A non-empty code of any other length gets strCT22. The structure
                                // failure above uses strCt22, which is read from the same cell.
                                HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colMst, strCT22, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // CMT/Hộ chiếu
                        HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colCmt, false);
                        // A row with neither a tax code nor an ID marks both cells pink.
                        if (string.IsNullOrEmpty(td1arrARowValue[1].Trim()) && string.IsNullOrEmpty(td1arrARowValue[2].Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colCmt, strCT26, i + 1);
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colMst, strCT26, 0);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        // Contains(" ") is tested on the untrimmed ID, so even a trailing space is
                        // an error. An empty ID is excluded from the duplicate count by the
                        // isNullString filter.
                        if (td1arrARowValue[2].Contains(" "))
                        {
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colCmt, strCT25, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            int iTrungCmt = tbl.RowsValues.Count(p => p.RowValue[2].Equals(td1arrARowValue[2].Trim()) && !HTKKFormater.isNullString(p.RowValue[2]));
                            if (iTrungCmt > 1)
                            {
                                // Here a repeated ID is an error (pink), while list 1 treats the
                                // same case as a warning.
                                HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colCmt, HTKKFile.GetMessage(sCt, GeneralFunctions.ArrayCellId("E_41")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // AS flags the invoice group. All three invoice cells get strCt53, and
                        // only the first carries the row number.
                        strCheck = sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("AS") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colKyHieuHd, strCt53, i + 1);
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colSoHd, strCt53, 0);
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colNgayHd, strCt53, 0);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colKyHieuHd, false);
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colNgayHd, false);
                            if (td1iYear > 2018 || (td1iYear == 2018 && td1iMonth >= 8))
                            {
                                string str_SoHD = (sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("I") - 1].Value).ToString();
                                if (ConvertHelpers.ConvertToDouble(str_SoHD) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colSoHd, strCt127, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                    HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colSoHd, false);
                            }
                            else
                                HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colSoHd, false);

                        }

                        // Z is the helper for the first tax amount column.
                        strCheck = sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("Z") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colThueGTGTKhauTru, strCT28, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThueGTGTKhauTru, false);
                        }

                        // AT is the helper for the amount column at template position 9.
                        strCheck = sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("AT") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colThuePhaiNop, strCt62, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThuePhaiNop, false);
                        }

                        // AR is the helper for the column at template position 10. When it does
                        // not flag, the post-cut-off rule on column M runs instead.
                        strCheck = sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("AR") - 1].Text;
                        if (strCheck.Trim().Equals("1"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colThueGTGTDuocKhauTru, strCt40, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            // After the cut-off, column M must be 0. AutoBindData_2 locks M at "0"
                            // for such periods.
                            if (td1iYear > 2018 || (td1iYear == 2018 && td1iMonth >= 8))
                            {
                                string str_ThueGTGT = ((sCt.Cells[plTblStartTD1 + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value).ToString());
                                if (ConvertHelpers.ConvertToDouble(str_ThueGTGT) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sCt, plTblStartTD1 + i, td1colThueGTGTDuocKhauTru, strCt128, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                    HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThueGTGTDuocKhauTru, false);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sCt, plTblStartTD1 + i, td1colThueGTGTDuocKhauTru, false);
                            }
                        }
                    }
                }
                // Same tab colour rule as the other validators, applied to tab 2.
                if (level == (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN)
                    sCt.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == (int)HTKKEnum.LEVEL.CANH_BAO)
                    sCt.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sCt.FpSpread.TabStrip[2].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
		
        #region Sheet[3] - Phu_Luc_05_KHBS_QTT.xls

        /// <summary>
        /// Checks the annex rows: codes, dates, the code hierarchy, and presence on list 1 or list
        /// 2.
        /// </summary>
        public void Validate_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                // Thông báo lỗi
                string strCT011 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[70, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT012 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[71, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // strCT013 reads row 38, the same row that Validate_1 uses for a code equal to the
                // declarant's.
                string strCT013 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT014 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[72, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT015 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[73, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT016 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[74, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT017 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[75, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT018 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT020 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[78, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT025 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[83, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT027 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[85, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCT031 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[89, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt40 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[96, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCt63 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[115, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // The annex, sheet 3. Its rows are matched against lists 1 and 2 by tax code.
                FarPoint.Win.Spread.SheetView sSubTkn = winFpSpread.Sheets[3];

                int level = 0;
                levelWarning.TryGetValue(3, out level);

                HTKKCMCSheetInfo Sheet = ToKhaiInfo.SheetInfos[3];
                HTKKCMCTableInfo tbl = Sheet.Tables[0];
                string strMST = TTinChung.mst;
                // The header's second code is read from the annex with a default of "0", as list 1
                // does.
                string strMST_NH = GeneralFunctions.GetValueCustom(sSubTkn, 13, HTKKFile.ColumnLettersToIndex("E"), "0");

                // Row and column indexes are 0-based, taken from the template like in the other
                // validators.
                int plTblStart = tbl.Location.DataLocationTemplateRowStart - 1;
                int colStt = tbl.RowsInfo.Cells[0].CellTemplate.ColIndex - 1;
                int colMst = tbl.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int colHoTen = tbl.RowsInfo.Cells[2].CellTemplate.ColIndex - 1;
                int colNgaySinh = tbl.RowsInfo.Cells[3].CellTemplate.ColIndex - 1;
                int colMstNpt = tbl.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int col5 = tbl.RowsInfo.Cells[5].CellTemplate.ColIndex - 1;
                int col6 = tbl.RowsInfo.Cells[6].CellTemplate.ColIndex - 1;
                int col7 = tbl.RowsInfo.Cells[7].CellTemplate.ColIndex - 1;
                int col8 = tbl.RowsInfo.Cells[8].CellTemplate.ColIndex - 1;
                int col9 = tbl.RowsInfo.Cells[9].CellTemplate.ColIndex - 1;
                int col12 = tbl.RowsInfo.Cells[12].CellTemplate.ColIndex - 1;
                int col13 = tbl.RowsInfo.Cells[13].CellTemplate.ColIndex - 1;
                int col14 = tbl.RowsInfo.Cells[14].CellTemplate.ColIndex - 1;
                int col15 = tbl.RowsInfo.Cells[15].CellTemplate.ColIndex - 1;
                int col16 = tbl.RowsInfo.Cells[16].CellTemplate.ColIndex - 1;
                int col17 = tbl.RowsInfo.Cells[17].CellTemplate.ColIndex - 1;
                int col18 = tbl.RowsInfo.Cells[18].CellTemplate.ColIndex - 1;
                int col19 = tbl.RowsInfo.Cells[19].CellTemplate.ColIndex - 1;
                // colTuThang and colDenThang are template cells 20 and 21. RowValue[20] below is
                // the same start-month column, but the month checks further down read the cell
                // text instead.
                int colTuThang = tbl.RowsInfo.Cells[20].CellTemplate.ColIndex - 1;
                int colDenThang = tbl.RowsInfo.Cells[21].CellTemplate.ColIndex - 1;

                // DenThang is in MM/yyyy form. A period ending in month 12 gives the first day of
                // month 12, so a row ending in month 12 passes and any later month fails.
                string strDenThang = PeriodInfo.DenThang;

                // The period end is turned into the first day of its month. A row's end month
                // later than this is an error.
                DateTime dtDenThang = ConvertHelpers.ConvertToDateTime("01/" + strDenThang, "dd/MM/yyyy");

                // Nam is the declared year as text, prefixed below to form the first day of that
                // year.
                string strNam = PeriodInfo.Nam;

                // January 1 of the declared year is the earliest allowed start month.
                DateTime dtNam = ConvertHelpers.ConvertToDateTime("01/01/" + strNam, "dd/MM/yyyy");

                // Data rows
                int iCnt = tbl.RowsValues.Count;
                int limit = 100000;
                int count1 = 0;
                if (iCnt < limit)
                    count1 = iCnt;
                else
                    count1 = limit;

                // Same cap as the other lists: the smaller of the row count and 100,000.
                int loops = count1;
                if (loops > 0)
                {
                    for (int i = 0; i < loops; i++)
                    {
                        // Highlights are cleared before each row is checked, as on list 1. col5
                        // and col6 are not in this list.
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colStt, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colMst, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colHoTen, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colNgaySinh, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colMstNpt, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col7, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colTuThang, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col8, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col9, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col12, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col13, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col14, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col15, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col16, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col17, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col18, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col19, false);
                        // Positions in arrARowValue match the template cell order used for the
                        // column indexes above.
                        string[] arrARowValue = tbl.RowsValues[i].RowValue.ToArray();
                        // Only a first row that the template says need not be validated is
                        // skipped, after its highlights have been cleared.
                        if (i == 0 && !GeneralFunctions.HaveToValidateRow(tbl.RowsInfo, arrARowValue))
                        {
                            continue;
                        }

                        // Stt
                        if (string.IsNullOrEmpty(arrARowValue[0]))
                        {
                            // Position 0 must be filled on every checked row.
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colStt, strCT011, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                            HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colStt, false);

                        // MST người nộp thuế
                        if (string.IsNullOrEmpty(arrARowValue[1].Trim()))
                        {
                            // An empty taxpayer code gets strCT020, the message used throughout
                            // this method for required values.
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, strCT020, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else if (arrARowValue[1].Trim().Length == 10 || arrARowValue[1].Trim().Length == 12)
                        {
                            // For 10- or 12-character codes the checks go in this order:
                            // structure, then the declarant's own code, then the header's second
                            // code, then the lookups.
                            if (!ValidateBase.CheckMaSoThueCCCD(arrARowValue[1].Trim()))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, strCT012, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else if (strMST.Equals(arrARowValue[1].Trim()))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, strCT013, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else if (!HTKKFormater.isNullString(strMST_NH) && strMST_NH.Equals(arrARowValue[1].Trim()))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, strCt40, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else
                            {
                                // MST phải có trên bảng kê sheet 1 hoặc sheet 2
                                int iTrung = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => p.RowValue[2].Equals(arrARowValue[1].Trim()));
                                // The taxpayer's code must be on sheet 1 (code at position 2) or
                                // on sheet 2 (code at position 1). A cell already pink keeps its
                                // first message.
                                if (iTrung == 0)
                                {
                                    iTrung = ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => p.RowValue[1].Equals(arrARowValue[1].Trim()));
                                    if (iTrung == 0 && sSubTkn.Cells[plTblStart + i, colMst].BackColor != Color.Pink)
                                    {
                                        // This message is set only when the code is found on
                                        // neither list and no earlier check has marked the cell.
                                        HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_90")), i + 1);
                                        level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                    }
                                }

                                // MST trùng MST người phụ thuộc
                                int iTrungNpt = tbl.RowsValues.Count(p => p.RowValue[4].Equals(arrARowValue[1].Trim()));
                                // A taxpayer code that also appears as a dependant code (position
                                // 4) anywhere in the annex, this row included, gives a warning.
                                if (iTrungNpt >= 1 && sSubTkn.Cells[plTblStart + i, colMst].BackColor != Color.Pink)
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, colMst, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_89")));
                                    if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                                }
                                else
                                {
                                    // Removal is skipped on a pink cell, so an error from the list
                                    // lookup above is not cleared here.
                                    if (sSubTkn.Cells[plTblStart + i, colMst].BackColor != Color.Pink)
                                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colMst, false);
                                }
                            }
                        }
                        else
                        {
                            // A non-empty code of any other length gets the same message as a
                            // structure failure.
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, strCT012, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }

                        // Họ tên
                        string hoTenValue = sSubTkn.Cells[plTblStart + i, colHoTen].Text;
                        // The name is read from the cell's displayed text, not from RowValue.
                        if (string.IsNullOrEmpty(hoTenValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colHoTen, strCT014, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                            HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colHoTen, false);

                        // Ngày sinh
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colNgaySinh, false);
                        // An empty birth date is allowed, and only a filled one is checked.
                        if (!string.IsNullOrEmpty(arrARowValue[3]))
                        {
                            DateTime dNgaySinh;
                            // Accepts only dd/MM/yyyy on or after 1 January 1900. A birth date in
                            // the future is an error, and so is a birth month later than the row's
                            // start month.
                            if (HTKKFormater.IsDateTime(arrARowValue[3], "dd/MM/yyyy", out dNgaySinh) && dNgaySinh >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                            {
                                // DateTime.Now.Date is today's local date, so a birth date equal
                                // to today passes.
                                if (dNgaySinh > DateTime.Now.Date)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colNgaySinh, strCT015, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                {
                                    // The comparison with the start month needs position 20. If it
                                    // is empty, that comparison is skipped.
                                    if (!arrARowValue[20].Trim().Equals(""))
                                    {
                                        int TuthangValue = 0;
                                        int TunamValue = 0;
                                        // Example: with start month 03 of year Y and a birth date
                                        // in month 05 of Y, 5 > 3 flags the row. A birth in month
                                        // 03 of Y passes.
                                        TuthangValue = ConvertHelpers.ConvertToInt(arrARowValue[20].Split('/')[0], 0);
                                        // The start month is split on "/". A value without "/"
                                        // throws IndexOutOfRange, and that goes to the method's
                                        // catch.
                                        TunamValue = ConvertHelpers.ConvertToInt(arrARowValue[20].Split('/')[1], 0);

                                        // Only year and month are compared, so a birth on any day
                                        // of the start month passes.
                                        if (dNgaySinh.Year > TunamValue || (dNgaySinh.Year == TunamValue && dNgaySinh.Month > TuthangValue))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colNgaySinh, strCT027, i + 1);
                                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Text that is not a dd/MM/yyyy date, or a date before 1900, gets
                                // strCT025, the shared format message.
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colNgaySinh, strCT025, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // MST người phụ thuộc
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colMstNpt, false);
                        // Dependant codes are checked without Trim. A leading or trailing space
                        // changes the length and fails the 10/12-character rule.
                        if (arrARowValue[4].Length > 0)
                        {
                            // Only 10- or 12-character codes reach the structure check. Any other
                            // length gets strCT016.
                            if (arrARowValue[4].Length == 10 || arrARowValue[4].Length == 12)
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(arrARowValue[4]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMstNpt, strCT016, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                                else
                                {
                                    // A dependant code equal to the declarant's code is only a
                                    // warning, and the checks below can still turn the cell pink.
                                    if (arrARowValue[4] == strMST)
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, colMstNpt, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_89")));
                                        if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                                    }

                                    // A dependant code that equals any taxpayer code in the list
                                    // is a warning. Only when it does not is a repeated dependant
                                    // code (count over 1, including this row) an error.
                                    int iTrungNnt = tbl.RowsValues.Count(p => p.RowValue[1].Equals(arrARowValue[4]));
                                    // The warning applies when the dependant code equals any
                                    // taxpayer code at position 1 of the annex, and only if the
                                    // cell is not already pink.
                                    if (iTrungNnt >= 1 && sSubTkn.Cells[plTblStart + i, colMstNpt].BackColor != Color.Pink)
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, colMstNpt, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_89")));
                                        if (level != (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN) level = (int)HTKKEnum.LEVEL.CANH_BAO;
                                    }
                                    else
                                    {
                                        // The count includes this row, so 2 means one other row
                                        // repeats the same dependant code.
                                        int iTrungNpt = tbl.RowsValues.Count(p => p.RowValue[4].Equals(arrARowValue[4]));
                                        if (iTrungNpt > 1 && sSubTkn.Cells[plTblStart + i, colMstNpt].BackColor != Color.Pink)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMstNpt, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_124")), i + 1);
                                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMstNpt, strCT016, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // col7 is read from its displayed text, and any space in it is an error.
                        string col7Value = sSubTkn.Cells[plTblStart + i, col7].Text;
                        if (!string.IsNullOrEmpty(col7Value) && col7Value.Contains(" "))
                        {
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col7, strCT017, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                            HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, col7, false);

                        // Các cặp chỉ tiêu phải nhập đủ
                        if (!HTKKFormater.isNullString(arrARowValue[6]))
                        {
                            // Each pair below needs its earlier position when the later one is
                            // filled: 6 needs 5, 9 needs 8, 13 needs 12, 15 needs 14, 17 needs 16,
                            // and 19 needs 18. Each pair takes its message from E110 to E115 in
                            // turn.
                            if (HTKKFormater.isNullString(arrARowValue[5]))
                            {
                                // For the first two pairs both cells turn pink. For the later
                                // pairs only the filled cell is marked.
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col5, strCT020, 0);
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col6, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_110")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        if (!HTKKFormater.isNullString(arrARowValue[9]))
                        {
                            if (HTKKFormater.isNullString(arrARowValue[8]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col8, strCT020, 0);
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col9, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_111")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        if (!HTKKFormater.isNullString(arrARowValue[13]))
                        {
                            if (HTKKFormater.isNullString(arrARowValue[12]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col13, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_112")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        if (!HTKKFormater.isNullString(arrARowValue[15]))
                        {
                            if (HTKKFormater.isNullString(arrARowValue[14]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col15, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_113")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        if (!HTKKFormater.isNullString(arrARowValue[17]))
                        {
                            if (HTKKFormater.isNullString(arrARowValue[16]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col17, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_114")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        if (!HTKKFormater.isNullString(arrARowValue[19]))
                        {
                            if (HTKKFormater.isNullString(arrARowValue[18]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col19, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_115")), i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // Mã cấp dưới phải bắt đầu bằng mã cấp trên
                        if (!HTKKFormater.isNullString(arrARowValue[18]) && !HTKKFormater.isNullString(arrARowValue[16]))
                        {
                            // A 7-character lowest-level code must start with its 5-character
                            // parent. For example, "1234567" needs parent "12345". Other lengths
                            // only give a warning.
                            if (arrARowValue[18].Length == 7 && arrARowValue[16].Length == 5)
                            {
                                // Length 7 was checked first, so Substring(0, 5) always has five
                                // characters to take. Example: "1234567" needs parent "12345".
                                if (!arrARowValue[18].Substring(0, 5).Equals(arrARowValue[16]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col18, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_101")), i + 1);
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col19, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_101")), 0);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                            }
                            else if (!(arrARowValue[18].Length == 7))
                            {
                                // A lowest-level code of another length only colours both cells
                                // yellow and does not change level, so the tab can stay white.
                                // When position 18 has 7 characters but position 16 does not have
                                // 5, neither branch runs.
                                HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, col18, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_104")));
                                HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, col19, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_104")));
                            }
                        }

                        if (!HTKKFormater.isNullString(arrARowValue[16]) && !HTKKFormater.isNullString(arrARowValue[14]))
                        {
                            // A 5-character middle code must start with its 3-character parent.
                            // For example, "12345" needs "123".
                            if (arrARowValue[16].Length == 5 && arrARowValue[14].Length == 3)
                            {
                                if (!arrARowValue[16].Substring(0, 3).Equals(arrARowValue[14]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col16, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_102")), i + 1);
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col17, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_102")), 0);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                            }
                            else if (!(arrARowValue[16].Length == 5))
                            {
                                // A middle code of another length only warns and leaves level
                                // unchanged.
                                HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, col16, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_105")));
                                HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, col17, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_105")));
                            }
                        }

                        if (!HTKKFormater.isNullString(arrARowValue[14]) && !HTKKFormater.isNullString(arrARowValue[12]))
                        {
                            // A 3-character top code other than "999" is an error unless position
                            // 12 is "01". The placeholder codes set by CellEditchange_3 are 999,
                            // 99999 and 9999999.
                            if (arrARowValue[14].Length == 3 && !arrARowValue[14].Equals("999") && !arrARowValue[12].Equals("01"))
                            {
                                // Example: "101" with position 12 set to "02" is flagged. The same
                                // code with "01", or the code "999", passes.
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col14, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_103")), i + 1);
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col15, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_103")), 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            else if (!(arrARowValue[14].Length == 3))
                            {
                                // A top code of another length only warns and leaves level
                                // unchanged.
                                HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, col14, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_106")));
                                HTKKFile.SetNodeBackGroundYellow(sSubTkn, plTblStart + i, col15, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_106")));
                            }
                        }

                        // Từ tháng - đến tháng
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colTuThang, false);
                        HTKKFile.RemoveValidate(sSubTkn, plTblStart + i, colDenThang, false);
                        // The month cells are read as displayed text, not from RowValue.
                        string tuThangValue = sSubTkn.Cells[plTblStart + i, colTuThang].Text;
                        string denThangValue = sSubTkn.Cells[plTblStart + i, colDenThang].Text;
                        DateTime dateU;
                        DateTime dateV;
                        // A missing start month is an error. The message is strCT020 without a row
                        // number.
                        if (string.IsNullOrEmpty(tuThangValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colTuThang, strCT020, 0);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        else
                        {
                            // Months are entered as MM/yyyy and checked by prefixing "01/". A
                            // start before January of the declared year is an error.
                            if (HTKKFormater.IsDateTime("01/" + tuThangValue, "dd/MM/yyyy", out dateU))
                            {
                                // A result below 0 means the start is before January of the
                                // declared year.
                                if (DateTime.Compare(dateU, dtNam) < 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colTuThang, HTKKFile.GetMessage(sSubTkn, GeneralFunctions.ArrayCellId("E_123")), i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colTuThang, strCT025, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        if (!string.IsNullOrEmpty(denThangValue))
                        {
                            if (HTKKFormater.IsDateTime("01/" + denThangValue, "dd/MM/yyyy", out dateV))
                            {
                                // An end month later than the period's end month fails, and an
                                // equal one passes.
                                if (dateV > dtDenThang)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colDenThang, strCt63, i + 1);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colDenThang, strCT025, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }
                        else
                        {
                            // A missing end month is an error as well.
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colDenThang, strCT020, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                        // A start month later than the end month marks both cells. Only year and
                        // month are compared.
                        if (!string.IsNullOrEmpty(tuThangValue) && !string.IsNullOrEmpty(denThangValue))
                        {
                            // Both months are parsed again, so the order check runs only when both
                            // are readable.
                            if (HTKKFormater.IsDateTime("01/" + tuThangValue, "dd/MM/yyyy", out dateU) && HTKKFormater.IsDateTime("01/" + denThangValue, "dd/MM/yyyy", out dateV))
                            {
                                if (dateU.Year > dateV.Year || (dateU.Year == dateV.Year && dateU.Month > dateV.Month))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colTuThang, strCT018, i + 1);
                                    HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colDenThang, strCT018, 0);
                                    level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                                }
                            }
                        }

                        // Position 9 is required on every checked row, regardless of the pair
                        // check above.
                        if (string.IsNullOrEmpty(arrARowValue[9]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col9, strCT020, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }

                        // With type "01" and a name present, the placeholder codes are not
                        // allowed.
                        if (arrARowValue[12].Trim().Equals("01") && !arrARowValue[13].Trim().Equals(""))
                        {
                            // Equals is exact, so only the exact placeholder strings written by
                            // CellEditchange_3 match.
                            if (arrARowValue[14].Equals("999"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col15, strCT025, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            if (arrARowValue[16].Equals("99999"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col17, strCT025, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            if (arrARowValue[18].Equals("9999999"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col19, strCT025, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // If any of the three names is filled in, the code in position 13 and all
                        // three names must be filled in.
                        if (!arrARowValue[15].Equals("") || !arrARowValue[17].Equals("") || !arrARowValue[19].Equals(""))
                        {
                            // When any name is present, the code at position 13 and all three
                            // names must be filled in. Each missing one is marked.
                            if (arrARowValue[13].Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col13, strCT020, i + 1);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            if (arrARowValue[15].Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col15, strCT020, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            if (arrARowValue[17].Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col17, strCT020, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                            if (arrARowValue[19].Equals(""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, col19, strCT020, 0);
                                level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                            }
                        }

                        // MST người nộp thuế phải có trên bảng kê sheet 1 hoặc sheet 2
                        int iCoTrongBangKe = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => p.RowValue[2].Equals(arrARowValue[1].Trim()));
                        // Same lookup as in the code check, but reached for every row. A cell that
                        // is already pink keeps its earlier message, so strCT031 appears only when
                        // nothing else marked the code.
                        if (iCoTrongBangKe == 0)
                        {
                            iCoTrongBangKe = ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => p.RowValue[1].Equals(arrARowValue[1].Trim()));
                        }
                        if (iCoTrongBangKe == 0 && sSubTkn.Cells[plTblStart + i, colMst].BackColor != Color.Pink)
                        {
                            HTKKFile.SetNodeBackGroundPink(sSubTkn, plTblStart + i, colMst, strCT031, i + 1);
                            level = (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN;
                        }
                    }

                }
                // Same tab colour rule, applied to tab 3.
                if (level == (int)HTKKEnum.LEVEL.CHI_TIEU_DIEU_KIEN)
                    sSubTkn.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (level == (int)HTKKEnum.LEVEL.CANH_BAO)
                    sSubTkn.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sSubTkn.FpSpread.TabStrip[3].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion
        /**
         * <summary>
         * Read Excel data
         * </summary>
         * <param name="filePath"></param>
         * <param name="rowInfo"></param>
         * <param name="DataLocationTaiBangKeRowStart"></param>
         * <param name="iColCheck"></param>
         * <returns></returns>
         */
        public static List<HTKKCMCRowValue> GetDataFromExcelFile(string filePath, HTKKCMCRowInfo rowInfo, int DataLocationTaiBangKeRowStart, int iColCheck)
        {
            // Hands off to the shared reader with an empty stop-column name. The file path, row
            // layout, start row and iColCheck pass through unchanged.
            try
            {
                String stopCountColName = "";
                return GeneralFunctions.GetDataFromExcelFile(filePath, rowInfo, DataLocationTaiBangKeRowStart,
                    stopCountColName, iColCheck);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /**
         * <summary>
         * function check datetime Between month
         * </summary>
         * <param name="checkDate"></param>
         * <param name="beginDate"></param>
         * <param name="endDate"></param>
         */
        public bool IsBetweenMonth(DateTime checkDate, DateTime beginDate, DateTime endDate)
        {
            try
            {
                // Both ends are inclusive. The non-short-circuit & evaluates both comparisons,
                // with the same result.
                return checkDate >= beginDate & checkDate <= endDate;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /**
         * <summary>
         * function get datetime
         * </summary>
         * <param name="thang"></param>
         */
        public DateTime GetMonth(string thang)
        {
            try
            {
                // Forces the day part to "01". The input is expected as an 8-character ddMMyyyy
                // string, so the result is always the first day of that month. A string shorter
                // than two characters, or one that does not parse after the replacement, throws
                // and is rethrown.
                thang = thang.Remove(0, 2).Insert(0, "01");
                // Example: a value with day 15 and month 03 becomes day 01 of month 03 of the same
                // year. ParseExact with a null provider uses the current culture.
                return DateTime.ParseExact(thang, "ddMMyyyy", null);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /**
         * Tự động điền dữ liệu
         */
        #region Sheet[1] - Bang_Ke_05_1_QTT.xls
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {

            // The header cells become buttons that keep the cell's existing caption. TwoState
            // false makes each a push button rather than a toggle. ButtonClick_1 handles their
            // clicks by row and column.
            ButtonCellType buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            // The caption is read before the CellType is replaced, so the header text stays on the
            // button.
            buttonCell.Text = sView.Cells[16, HTKKFile.ColumnLettersToIndex("D") - 1].Text;
            // Pictures are loaded from a path relative to the current working directory. A missing
            // file throws, and this method has no catch.
            buttonCell.Picture = Image.FromFile("..\\Pictures\\sort2.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[16, HTKKFile.ColumnLettersToIndex("D") - 1].CellType = buttonCell;

            // H18 is the sort button that ButtonClick_1 keys on template cell 4.
            buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            buttonCell.Text = sView.Cells[17, HTKKFile.ColumnLettersToIndex("H") - 1].Text;
            buttonCell.Picture = Image.FromFile("..\\Pictures\\sort2.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[17, HTKKFile.ColumnLettersToIndex("H") - 1].CellType = buttonCell;

            // Q17 sorts on template cell 13. WordWrap lets a long caption span lines.
            buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            buttonCell.Text = sView.Cells[16, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
            buttonCell.WordWrap = true;
            buttonCell.Picture = Image.FromFile("..\\Pictures\\sort2.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[16, HTKKFile.ColumnLettersToIndex("Q") - 1].CellType = buttonCell;


            // G20 uses the Check picture and opens the select-rows dialog in ButtonClick_1.
            buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            buttonCell.Text = sView.Cells[19, HTKKFile.ColumnLettersToIndex("G") - 1].Text;
            buttonCell.Picture = Image.FromFile("..\\Pictures\\Check.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[19, HTKKFile.ColumnLettersToIndex("G") - 1].CellType = buttonCell;

            // Each template row is visited, and its sheet row is the 1-based template start plus
            // i, less 1.
            int iCountRow = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count;
            for (int i = 0; i < iCountRow; i++)
            {
                int sView_rowStart = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart + i - 1;

                // Rows with column S ticked get T/U/V unlocked, their formulas removed, and the
                // stored values at positions 17 to 19 restored.
                if (ConvertHelpers.ConvertToBool(sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("S") - 1].Text))
                {
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("T") - 1].ResetFormula();
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("U") - 1].ResetFormula();
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("V") - 1].ResetFormula();
                    // Positions 17 to 19 hold the hand-entered T, U and V values. The formulas are
                    // reset first, so recalculation cannot replace the restored numbers.
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("T") - 1].Value = ConvertHelpers.ConvertToDouble(ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues[i].RowValue[17]);
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("U") - 1].Value = ConvertHelpers.ConvertToDouble(ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues[i].RowValue[18]);
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("V") - 1].Value = ConvertHelpers.ConvertToDouble(ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues[i].RowValue[19]);
                }

                // Same cut-off as the validators: a year after 2018, or 2018 from month 8.
                int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                string[] Thang = PeriodInfo.TuThang.Split('/');
                int iMonth = ConvertHelpers.ConvertToInt(Thang[0], 0);
                if (year > 2018 || (year == 2018 && iMonth >= 8))
                {
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("I") - 1].Value = "0";
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = true;
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("R") - 1].ResetFormula();
                    sView.Cells[sView_rowStart, HTKKFile.ColumnLettersToIndex("R") - 1].Value = "0";
                }
            }


            // Reindexing runs after all row edits so that it sees the final rows.
            GeneralFunctions.fpSpReindexingSheetTemplate2(sView, ToKhaiInfo.SheetInfos[1]);

        }
        #endregion
   
        #region Sheet[2] - Bang_Ke_05_2_QTT.xls
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {

            // Buttons at C17, G18 and K18 match the cells that ButtonClick_2 tests for its sorts.
            ButtonCellType buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            buttonCell.Text = sView.Cells[16, HTKKFile.ColumnLettersToIndex("C") - 1].Text;
            buttonCell.Picture = Image.FromFile("..\\Pictures\\sort2.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[16, HTKKFile.ColumnLettersToIndex("C") - 1].CellType = buttonCell;

            buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            buttonCell.Text = sView.Cells[17, HTKKFile.ColumnLettersToIndex("G") - 1].Text;
            buttonCell.Picture = Image.FromFile("..\\Pictures\\sort2.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[17, HTKKFile.ColumnLettersToIndex("G") - 1].CellType = buttonCell;

            buttonCell = new ButtonCellType();
            buttonCell.TwoState = false;
            buttonCell.Text = sView.Cells[17, HTKKFile.ColumnLettersToIndex("K") - 1].Text;
            buttonCell.Picture = Image.FromFile("..\\Pictures\\sort2.bmp");
            buttonCell.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[17, HTKKFile.ColumnLettersToIndex("K") - 1].CellType = buttonCell;

            // If C1 holds a button with text, that text moves to a flat blue button in C2. C1 is
            // then left as an empty, locked button.
            if (sView.Cells[0, HTKKFile.ColumnLettersToIndex("C") - 1].CellType.GetType().Name == "ButtonCellType")
            {
                // The type is matched by its name, so only a cell of exactly ButtonCellType is
                // handled here.
                buttonCell = (ButtonCellType)sView.Cells[0, HTKKFile.ColumnLettersToIndex("C") - 1].CellType;
                String btnText = buttonCell.Text;
                // An empty caption leaves both C1 and C2 unchanged.
                if (!btnText.Equals(""))
                {
                    // The new C2 button has no shadow and blue text. ButtonClick_2 opens the
                    // template workbook when it is clicked.
                    buttonCell = new ButtonCellType();
                    buttonCell.TwoState = false;
                    buttonCell.Text = btnText;
                    buttonCell.ShadowSize = 0;
                    buttonCell.TextColor = System.Drawing.Color.Blue;
                    sView.Cells[1, HTKKFile.ColumnLettersToIndex("C") - 1].CellType = buttonCell;

                    buttonCell = new ButtonCellType();
                    buttonCell.TwoState = false;
                    buttonCell.ShadowSize = 0;
                    sView.Cells[0, HTKKFile.ColumnLettersToIndex("C") - 1].CellType = buttonCell;
                    sView.Cells[0, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                }
            }

            // Each row of list 2 gets the post-cut-off locks, tested with the same rule as list 1.
            int iCountRow = ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count;
            for (int i = 0; i < iCountRow; i++)
            {
                int plTblStart = ToKhaiInfo.SheetInfos[2].Tables[0].Location.DataLocationTemplateRowStart + i - 1;
                int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                string[] Thang = PeriodInfo.TuThang.Split('/');
                int iMonth = ConvertHelpers.ConvertToInt(Thang[0], 0);
                if (year > 2018 || (year == 2018 && iMonth >= 8))
                {
                    sView.Cells[plTblStart, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                    sView.Cells[plTblStart, HTKKFile.ColumnLettersToIndex("I") - 1].Value = "0";
                    sView.Cells[plTblStart, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                    sView.Cells[plTblStart, HTKKFile.ColumnLettersToIndex("M") - 1].ResetFormula();
                    sView.Cells[plTblStart, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";

                }
            }

            // Reindexing comes last, after every row has been edited.
            GeneralFunctions.fpSpReindexingSheetTemplate2(sView, ToKhaiInfo.SheetInfos[2]);

        }
        #endregion
      
        #region Sheet[3] - Phu_Luc_05_KHBS_QTT.xls
        public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The annex rows come from the template. The loop covers each one and reads the
                // nationality text from the sheet.
                List<HTKKCMCRowValue> dataRows = ToKhaiInfo.SheetInfos[3].Tables[0].RowsValues;
                // Only the column index of each id is used, and the row part (22) is ignored.
                int ctMaPb = GeneralFunctions.ArrayCellId("S_22")[0];
                int ctMaHuyenPb = GeneralFunctions.ArrayCellId("U_22")[0];
                int ctMaXaPb = GeneralFunctions.ArrayCellId("W_22")[0];
                for (int i = 0; i < dataRows.Count; i++)
                {
                    int plTblStart = ToKhaiInfo.SheetInfos[3].Tables[0].Location.DataLocationTemplateRowStart + i - 1;
                    // Rows whose nationality column Q reads "Khác" have their three place codes
                    // (S, U, W) locked. The indexes from ArrayCellId are used here as 0-based
                    // columns.
                    if (ConvertHelpers.ConvertToString(sView.Cells[plTblStart, HTKKFile.ColumnLettersToIndex("Q") - 1].Value) == "Khác")
                    {
                        // S, U and W are locked, which matches the state CellEditchange_3 leaves
                        // for nationality code "02".
                        sView.Cells[plTblStart, ctMaPb].Locked = true;
                        sView.Cells[plTblStart, ctMaHuyenPb].Locked = true;
                        sView.Cells[plTblStart, ctMaXaPb].Locked = true;
                    }
                }
                // Reindexing runs after the locks have been set.
                GeneralFunctions.fpSpReindexingSheetTemplate2(sView, ToKhaiInfo.SheetInfos[3]);

            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed bind does not stop the form from loading.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellEditchange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[3];
                // cQuocTich and the other indexes are the letters' column numbers, compared
                // directly with iCol.
                int cQuocTich = HTKKFile.ColumnLettersToIndex("Q");
                // Q5, Q6 and Q7 hold the column indexes of S, U and W, the place-name combo boxes,
                // and Q10 to Q12 those of R, T and V, the code cells.
                int Q5 = HTKKFile.ColumnLettersToIndex("S");
                int Q6 = HTKKFile.ColumnLettersToIndex("U");
                int Q7 = HTKKFile.ColumnLettersToIndex("W");

                int Q10 = HTKKFile.ColumnLettersToIndex("R");
                int Q11 = HTKKFile.ColumnLettersToIndex("T");
                int Q12 = HTKKFile.ColumnLettersToIndex("V");

                // iRow and iCol are 1-based, as shown by the -1 on every cell access.
                // WinInsertCombox subtracts the 1 itself.
                if (iCol == cQuocTich)
                {
                    // The place combo boxes are rebuilt with the full lists, which also blanks
                    // their text, before the nationality decides their content.
                    WinInsertCombox(sView, (int)iRow, Q5, HTKKWinDictionaryDiaDanh.TinhTP);
                    // The "ALL" key gives the full district and ward lists, not ones filtered by
                    // province.
                    WinInsertCombox(sView, (int)iRow, Q6, HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP["ALL"]);
                    WinInsertCombox(sView, (int)iRow, Q7, HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen["ALL"]);

                    string mQuocTich = "";
                    // TryGetValue leaves mQuocTich null when the displayed text is not a key, and
                    // that case goes to the else branch.
                    HTKKWinDictionaryDiaDanh.QuocTich.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text, out mQuocTich);
                    // Nationality code "02" locks the place names at "Khác" and fills the code
                    // cells with the 999/99999/9999999 placeholders. Any other nationality unlocks
                    // them and clears them.
                    if (mQuocTich == "02")
                    {
                        // Writes the choice to the shared dictionary GeneralFunctions.dicVar,
                        // which other code can read.
                        HTKKFile.AddOrUpdateDicStr(GeneralFunctions.dicVar, "QuocTich", "True");
                        // Locking after the values are set keeps the "Khác" placeholders from
                        // being changed by the user.
                        sView.Cells[(int)iRow - 1, Q5 - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, Q6 - 1].Locked = true;
                        sView.Cells[(int)iRow - 1, Q7 - 1].Locked = true;

                        sView.Cells[(int)iRow - 1, Q5 - 1].Value = "Khác";
                        sView.Cells[(int)iRow - 1, Q6 - 1].Value = "Khác";
                        sView.Cells[(int)iRow - 1, Q7 - 1].Value = "Khác";

                        // R, T and V get the placeholder codes that Validate_3 accepts for a top
                        // code and rejects when position 12 is "01".
                        sView.Cells[(int)iRow - 1, Q10 - 1].Value = "999";
                        sView.Cells[(int)iRow - 1, Q11 - 1].Value = "99999";
                        sView.Cells[(int)iRow - 1, Q12 - 1].Value = "9999999";
                    }
                    else
                    {
                        // Any other nationality, including an unknown one, stores "False" and
                        // reopens the place cells.
                        HTKKFile.AddOrUpdateDicStr(GeneralFunctions.dicVar, "QuocTich", "False");
                        sView.Cells[(int)iRow - 1, Q5 - 1].Locked = false;
                        sView.Cells[(int)iRow - 1, Q6 - 1].Locked = false;
                        sView.Cells[(int)iRow - 1, Q7 - 1].Locked = false;

                        // WinInsertCombox has already blanked S, U and W. R, T and V are cleared
                        // only here.
                        sView.Cells[(int)iRow - 1, Q5 - 1].Value = "";
                        sView.Cells[(int)iRow - 1, Q6 - 1].Value = "";
                        sView.Cells[(int)iRow - 1, Q7 - 1].Value = "";

                        sView.Cells[(int)iRow - 1, Q10 - 1].Value = "";
                        sView.Cells[(int)iRow - 1, Q11 - 1].Value = "";
                        sView.Cells[(int)iRow - 1, Q12 - 1].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        private static void WinInsertCombox(SheetView sView, int iRow, int iCol, string[] Values)
        {
            try
            {
                // Takes 1-based row and column and ignores anything below 1.
                if (iCol >= 1 && iRow >= 1)
                {
                    // A new ComboBoxCellType replaces whatever cell type the cell had before.
                    ComboBoxCellType cbb = new ComboBoxCellType();
                    cbb.Items = Values;
                    sView.Cells[iRow - 1, iCol - 1].CellType = cbb;
                    // The text is cleared so the cell shows no item from its earlier list.
                    sView.Cells[iRow - 1, iCol - 1].Text = "";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Copies the template to the temp folder, overwriting any earlier copy, and opens
                // it with the program associated with the file type. The user edits a copy, never
                // the template.
                String fileExcelName = System.IO.Path.GetTempPath() + sFileName;

                // The template is read from the excel subfolder of the configured folder. Passing
                // true to File.Copy overwrites an earlier temp copy.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, fileExcelName, true);
                Process.Start(fileExcelName);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure (missing template, locked temp file, no associated program) shows
                // message 0433 instead of throwing.
                frmMessage f = new frmMessage("0433", "3", "", "Thông báo");
                // The message is shown modally, and the handler that called this then carries on.
                f.ShowDialog();
            }
        }


        /// <summary>
        /// Đặt lại các chỉ tiêu tổng hợp trên tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        private void resetCT22_TK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Only cover cells are written, and the counts come from the template rows of
                // lists 1 and 2.
                SheetView sView0 = winFpSpread.Sheets[0];
                // CT22 is set to 0 first and then replaced by the count of sheet 1 rows below.
                sView0.Cells[CellID_Ct22[1], CellID_Ct22[0]].Value = 0;

                // CT38 loses its formula and takes the value of its column Q summary cell.
                sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].ResetFormula();
                sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].Value = sView0.Cells[CellID_Ct38_PL[1], CellID_Ct38_PL[0]].Value;

                // Counts rows with a non-empty name on sheet 1 and a non-empty first column on
                // sheet 2. CT21 is their sum, CT22 only the sheet 1 count.
                int ctBangKe = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => !HTKKFormater.isNullString(p.RowValue[1]));
                // The counts cover every row of each table, not only the first 100,000 that
                // validation checks.
                int ttBangKeChungTu = ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => !HTKKFormater.isNullString(p.RowValue[0]));

                // điều kiện 21
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("I_36")[1], GeneralFunctions.ArrayCellId("I_36")[0]].Value = ctBangKe + ttBangKeChungTu;
              
                //điều kiện 22
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("I_37")[1], GeneralFunctions.ArrayCellId("I_37")[0]].Value = ctBangKe;
            
            }
            catch (Exception ex)
            {
                // No logging here. The ClearData callers log and swallow the exception.
                throw ex;
            }
        }


        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The last sheet holds the message texts, so the loop stops one short of it.
            try
            {
                // Reindexes every sheet except the last one.
                for (int k = 0; k < ToKhaiInfo.SheetInfos.Count - 1; k++)
                {
                    // Sheet k of the spread is paired with sheet info k, so the two lists must
                    // stay in the same order.
                    GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[k], ToKhaiInfo.SheetInfos[k]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region  Import
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,  long iRow, long iCol)
        {
            // Runs when a list 1 cell changes. It recounts CT21, refreshes the cover indicators
            // that depend on the edited column, and may rewrite column R of the row.
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                // The template start is 1-based, like iRow.
                int plDataStart = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;
                // Header rows are ignored. iRow is 1-based and is compared with the 1-based
                // template start.
                if (iRow < plDataStart) return;

                // CT21
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("I_36")[1], GeneralFunctions.ArrayCellId("I_36")[0]].Value = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => p.RowValue[1] != "") + ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => p.RowValue[0] != "");


                // CT22
                SheetView sView0 = winFpSpread.Sheets[0];
                // Each edited column refreshes only the cover indicators that depend on it.
                // odrColD etc. are 1-based, matching iCol.
                if (iCol == odrColD)
                {
                    // Only one branch runs per edit. A column not listed refreshes nothing on the
                    // cover apart from CT21.
                    sView0.Cells[CellID_Ct22[1], CellID_Ct22[0]].Value = sView0.Cells[CellID_Ct22_PL01[1], CellID_Ct22_PL01[0]].Value;
                }

                else if (iCol == odrColQ)
                {
                    // A change in Q refreshes CT24, CT32 and CT35.
                    sView0.Cells[CellID_Ct24[1], CellID_Ct24[0]].Value = sView0.Cells[CellID_Ct24_PL[1], CellID_Ct24_PL[0]].Value;
                    sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
                }
                else if (iCol == odrColJ)
                {
                    // CT26
                    sView0.Cells[CellID_Ct26[1], CellID_Ct26[0]].Value = sView0.Cells[CellID_Ct26_PL[1], CellID_Ct26_PL[0]].Value;
                }
                else if (iCol == odrColH)
                {
                    // A change in H refreshes CT29 and CT32.
                    sView0.Cells[CellID_Ct29[1], CellID_Ct29[0]].Value = sView0.Cells[CellID_Ct29_PL[1], CellID_Ct29_PL[0]].Value;
                    sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                }
                else if (iCol == odrColR)
                {

                    // A change in R moves CT38 from formula to value, as resetCT22_TK does.
                    sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].ResetFormula();
                    sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].Value = sView0.Cells[CellID_Ct38_PL[1], CellID_Ct38_PL[0]].Value;
                }

                int[] iColList = new int[] { odrColH, odrColJ, odrColL, odrColM, odrColN, odrColO, odrColI };
                if (Array.IndexOf(iColList, (int)iCol) != -1)
                {
                    sView.Cells[(int)(iRow - 1), odrColR - 1].Formula = "AR" + iRow.ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs when a list 2 cell changes. It recounts CT21, refreshes the cover indicators,
            // then rewrites the L, M or K formulas of the edited row.
            try
            {
                // This version floors K at 0. The CT18 formula written from ButtonClick_2 does
                // not, so which one a row holds depends on the last action taken on it.
                string CT18formula = "IF(OR(F###=\"1\",F###=\"x\",F###=\"X\",F###=TRUE)," +
                                     "IF(ROUND((G###-J###)*0.2- M###,0) < 0, 0, ROUND((G###-J###)*0.2- M###,0))," +
                                     "IF(ROUND((G###-J###)*0.1 - M###,0) < 0, 0, ROUND((G###-J###)*0.1 - M###,0)))";
                // The edited row is compared with the 1-based template start, and header rows
                // return at once.
                int plDataStart = ToKhaiInfo.SheetInfos[2].Tables[0].Location.DataLocationTemplateRowStart;
                if (iRow < plDataStart) return;

                // CT21
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("I_36")[1], GeneralFunctions.ArrayCellId("I_36")[0]].Value = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count(p => p.RowValue[1] != "") + ToKhaiInfo.SheetInfos[2].Tables[0].RowsValues.Count(p => p.RowValue[0] != "");

                SheetView sView0 = winFpSpread.Sheets[0];
                SheetView sCt18_22 = winFpSpread.Sheets[2];
                // An F edit refreshes the largest set of indicators, since F switches the M and K
                // formulas between their two rates.
                if (iCol == odrColF)
                {
                    sView0.Cells[CellID_Ct24[1], CellID_Ct24[0]].Value = sView0.Cells[CellID_Ct24_PL[1], CellID_Ct24_PL[0]].Value;
                    sView0.Cells[CellID_Ct29[1], CellID_Ct29[0]].Value = sView0.Cells[CellID_Ct29_PL[1], CellID_Ct29_PL[0]].Value;
                    sView0.Cells[CellID_Ct30[1], CellID_Ct30[0]].Value = sView0.Cells[CellID_Ct30_PL[1], CellID_Ct30_PL[0]].Value;
                    sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                    sView0.Cells[CellID_Ct33[1], CellID_Ct33[0]].Value = sView0.Cells[CellID_Ct33_PL[1], CellID_Ct33_PL[0]].Value;
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].ResetFormula();
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
                    sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].ResetFormula();
                    sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].Value = sView0.Cells[CellID_Ct38_PL[1], CellID_Ct38_PL[0]].Value;
                }
                else if (iCol == odrColK)
                {
                    // A K edit refreshes CT24, CT32, CT33 and CT35.
                    sView0.Cells[CellID_Ct24[1], CellID_Ct24[0]].Value = sView0.Cells[CellID_Ct24_PL[1], CellID_Ct24_PL[0]].Value;
                    sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                    sView0.Cells[CellID_Ct33[1], CellID_Ct33[0]].Value = sView0.Cells[CellID_Ct33_PL[1], CellID_Ct33_PL[0]].Value;
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].ResetFormula();
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
                }
                else if (iCol == odrColJ)
                {
                    // A J edit refreshes only CT26 on the cover, though the K formula below is
                    // still rebuilt.
                    sView0.Cells[CellID_Ct26[1], CellID_Ct26[0]].Value = sView0.Cells[CellID_Ct26_PL[1], CellID_Ct26_PL[0]].Value;
                }
                else if (iCol == odrColG || iCol == odrColC)
                {
                    // G and C share one branch and refresh the same five indicators.
                    sView0.Cells[CellID_Ct29[1], CellID_Ct29[0]].Value = sView0.Cells[CellID_Ct29_PL[1], CellID_Ct29_PL[0]].Value;
                    sView0.Cells[CellID_Ct30[1], CellID_Ct30[0]].Value = sView0.Cells[CellID_Ct30_PL[1], CellID_Ct30_PL[0]].Value;
                    sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                    sView0.Cells[CellID_Ct33[1], CellID_Ct33[0]].Value = sView0.Cells[CellID_Ct33_PL[1], CellID_Ct33_PL[0]].Value;
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].ResetFormula();
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
                }
                else if (iCol == odrColH)
                {
                    // Only an H edit refreshes CT40 and CT41, both moved from formula to value.
                    sView0.Cells[CellID_Ct29[1], CellID_Ct29[0]].Value = sView0.Cells[CellID_Ct29_PL[1], CellID_Ct29_PL[0]].Value;
                    sView0.Cells[CellID_Ct30[1], CellID_Ct30[0]].Value = sView0.Cells[CellID_Ct30_PL[1], CellID_Ct30_PL[0]].Value;
                    sView0.Cells[CellID_Ct32[1], CellID_Ct32[0]].Value = sView0.Cells[CellID_Ct32_PL[1], CellID_Ct32_PL[0]].Value;
                    sView0.Cells[CellID_Ct33[1], CellID_Ct33[0]].Value = sView0.Cells[CellID_Ct33_PL[1], CellID_Ct33_PL[0]].Value;
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].ResetFormula();
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
                    sView0.Cells[CellID_Ct40[1], CellID_Ct40[0]].ResetFormula();
                    sView0.Cells[CellID_Ct40[1], CellID_Ct40[0]].Value = sView0.Cells[CellID_Ct40_PL[1], CellID_Ct40_PL[0]].Value;
                    sView0.Cells[CellID_Ct41[1], CellID_Ct41[0]].ResetFormula();
                    sView0.Cells[CellID_Ct41[1], CellID_Ct41[0]].Value = sView0.Cells[CellID_Ct41_PL[1], CellID_Ct41_PL[0]].Value;
                }
                else if (iCol == odrColL)
                {
                    // An L edit refreshes CT35 only.
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].ResetFormula();
                    sView0.Cells[CellID_Ct35[1], CellID_Ct35[0]].Value = sView0.Cells[CellID_Ct35_PL[1], CellID_Ct35_PL[0]].Value;
                }
                else if (iCol == odrColM)
                {
                    // An M edit moves CT38 from formula to value.
                    sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].ResetFormula();
                    sView0.Cells[CellID_Ct38[1], CellID_Ct38[0]].Value = sView0.Cells[CellID_Ct38_PL[1], CellID_Ct38_PL[0]].Value;
                }

                // Cập nhật công thức dòng bảng kê
                if (iCol == odrColH)
                {
                    // L gets 10% of H, rounded to a whole number. For example, H = 1,234,567 gives
                    // L = 123,457.
                    sCt18_22.Cells[(int)iRow - 1, odrColL - 1].Formula = CT16formula.Replace("###", iRow.ToString());
                }
                if (iCol == odrColF || iCol == odrColI)
                {
                    // M is I * 0.1 when F is ticked ("1", "x", "X" or TRUE), and I * 0.05
                    // otherwise. I = 1,000,000 gives 100,000 or 50,000.
                    sCt18_22.Cells[(int)iRow - 1, odrColM - 1].Formula = CT17formula.Replace("###", iRow.ToString());
                }
                if (iCol == odrColF || iCol == odrColG || iCol == odrColJ || iCol == odrColM)
                {
                    // K is (G - J) * 0.2 - M when F is ticked, otherwise (G - J) * 0.1 - M,
                    // floored at 0. G = 10,000,000, J = 2,000,000 and M = 100,000 give 1,500,000
                    // when ticked and 700,000 when not.
                    sCt18_22.Cells[(int)iRow - 1, odrColK - 1].Formula = CT18formula.Replace("###", iRow.ToString());
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Sheet[1]-BangKe
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Recalculating a list only refreshes the cover indicators.
                FinishImportExcel(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region Sheet[2]-BangKe
        public void UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // List 2 uses the same cover refresh as list 1.
                FinishImportExcel(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
