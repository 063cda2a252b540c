/*
 * Prepares and checks the first sheet of a declaration shown in a FarPoint Spread grid.
 * AutoBindData_0 fills the sheet from the period settings: it sets the two locked option boxes psc
 * and misaren, derives the budget code cells from them, locks or resets the cells tied to psc, and
 * formats the amount cells by currency. CellChange_0 and ButtonClick_0 handle user edits: they
 * rewrite the AV-column formulas whose inputs changed and keep the filer and agent boxes mutually
 * exclusive. Validate_0 marks bad cells pink and colors tab 0, and isValidDuLieuTK turns those tab
 * colors into a pass or fail result. Every method works on sheet 0 and SheetInfos[0], reads cell
 * positions from the same CellId properties, and logs any exception under its own name before
 * rethrowing it.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no data between calls except the cell-address strings. The sheet and the info objects
    /// passed to each method carry all the state.
    /// </summary>
    public class DeclarationSheetBinder
    {
        /// <summary>
        /// Each cell is named by a column-letter and row-number string. Its property converts that
        /// string on every read through GeneralFunctions.ArrayCellId. Element 0 is used as the
        /// column index and element 1 as the row index, so every access is written as Cells[id[1],
        /// id[0]].
        /// </summary>
        String cellId_O30 = "O_30";
        int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        String cellId_P30 = "P_30";
        int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        String cellId_Q30 = "Q_30";
        int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }

        String cellId_O35 = "O_35";
        int[] CellId_O35 { get { return GeneralFunctions.ArrayCellId(cellId_O35); } }
        String cellId_P35 = "P_35";
        int[] CellId_P35 { get { return GeneralFunctions.ArrayCellId(cellId_P35); } }
        String cellId_Q35 = "Q_35";
        int[] CellId_Q35 { get { return GeneralFunctions.ArrayCellId(cellId_Q35); } }

        /// <summary>
        /// Y30 and Z30 both receive the same code string from BindDMNN. Each of the six option
        /// cells in rows 30 and 35 leads to one code there.
        /// </summary>
        int[] CellId_Y30 { get { return GeneralFunctions.ArrayCellId("Y_30"); } }
        int[] CellId_Z30 { get { return GeneralFunctions.ArrayCellId("Z_30"); } }

        String cellId_ct20_donvi = "S_57";
        int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }

        String cellId_ct20_daily = "AC_57";
        int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }

        /// <summary>
        /// The two option boxes that pick the calculation variant. Several methods cast their
        /// values straight to bool, so they must hold bool values before those methods read them.
        /// </summary>
        int[] CellId_psc { get { return GeneralFunctions.ArrayCellId("O_71"); } }
        int[] CellId_misaren { get { return GeneralFunctions.ArrayCellId("O_73"); } }

        /// <summary>
        /// The calculated AV cells. Each receives a formula string in CellChange_0 or ReCalculate,
        /// and none takes user input in this class.
        /// </summary>
        int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId("AV_86"); } }
        int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId("AV_88"); } }
        int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId("AV_91"); } }
        int[] CellId_ct44 { get { return GeneralFunctions.ArrayCellId("AV_93"); } }
        int[] CellId_ct45 { get { return GeneralFunctions.ArrayCellId("AV_94"); } }
        int[] CellId_ct47 { get { return GeneralFunctions.ArrayCellId("AV_96"); } }
        int[] CellId_ct49 { get { return GeneralFunctions.ArrayCellId("AV_98"); } }
        int[] CellId_ct50 { get { return GeneralFunctions.ArrayCellId("AV_99"); } }
        int[] CellId_ct53 { get { return GeneralFunctions.ArrayCellId("AV_102"); } }
        int[] CellId_ct54 { get { return GeneralFunctions.ArrayCellId("AV_103"); } }
        int[] CellId_ct61 { get { return GeneralFunctions.ArrayCellId("AV_111"); } }
        int[] CellId_ct63 { get { return GeneralFunctions.ArrayCellId("AV_113"); } }
        int[] CellId_ct66 { get { return GeneralFunctions.ArrayCellId("AV_116"); } }
        int[] CellId_ct67 { get { return GeneralFunctions.ArrayCellId("AV_117"); } }

        /// <summary>
        /// O_69 shows the currency name and BG_69 holds its code. The code in BG_69, not the name,
        /// decides the rounding and the formatting.
        /// </summary>
        int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("O_69"); } }
        int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_69"); } }

        /// <summary>
        /// These cells serve only as keys for HTKKFile.GetMessage in Validate_0, which reads the
        /// validation message texts through them.
        /// </summary>
        String cellId_E13 = "E_13";
        int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId(cellId_E13); } }
        String cellId_E19 = "E_19";
        int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId(cellId_E19); } }
        String cellId_E25 = "E_25";
        int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId(cellId_E25); } }
        String cellId_E28 = "E_28";
        int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId(cellId_E28); } }
        String cellId_E29 = "E_29";
        int[] CellId_E29 { get { return GeneralFunctions.ArrayCellId(cellId_E29); } }
        String cellId_E31 = "E_31";
        int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId(cellId_E31); } }
        int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }

        /// <summary>
        /// Fills the sheet from the period settings. The order of steps matters: psc and misaren must
        /// hold their bool values before BindDMNN and LockUnlockCellsPSCVSP run, because both cast
        /// those cells straight to bool.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet and its matching SheetInfos entry are bound. Other sheets
                // in the spread are left alone.
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                // psc and misaren are locked, so they only ever reflect ToChucCNDNVonChuyenNhuong. A
                // value of 1 checks psc, 2 checks misaren, and any other value leaves both unchecked,
                // which check1 in Validate_0 then marks.
                sViewTK.Cells[CellId_psc[1], CellId_psc[0]].Locked = true;
                sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Locked = true;
                sViewTK.Cells[CellId_psc[1], CellId_psc[0]].Value = (PeriodInfo.ToChucCNDNVonChuyenNhuong == 1);
                sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value = (PeriodInfo.ToChucCNDNVonChuyenNhuong == 2);

                BindDMNN(sViewTK, PeriodInfo);

                LockUnlockCellsPSCVSP(sViewTK, sInfoTK);

                // Without an agent tax code, the filer and agent options
                // are both cleared. Otherwise a declaration that was not read from a data file
                // starts with the agent option checked.
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    if (!sInfoTK.IsReadDataFile) sViewTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                // Amount cells that take the currency format. ReCalculate later writes formulas to
                // cells on this same list, so their display follows the unit chosen here.
                String lstCellId = "AV_82###AV_83###AV_84###AV_85###AV_86###AV_87###AV_88###AV_89###AV_90###AV_91###AV_93###AV_94###AV_96###AV_97###AV_98###AV_99###AV_102###AV_103###AV_106###AV_107###AV_108###AV_109###AV_110###AV_111###AV_113###AV_116###AV_117";
                GeneralFunctions.changFormatCell(sViewTK, lstCellId, PeriodInfo.DonViTinhMa);

                // The code written to BG_69 is what CellChange_0 and ReCalculate later read to
                // choose between two-decimal and whole-number rounding.
                sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sViewTK.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;

                // The currency name cell is locked whatever the declaration type, so users can't
                // overwrite it.
                sViewTK.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sViewTK.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs last so it sees the values, locks and formats set above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the method's own name and rethrows, so the caller still sees the
                // failure.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks one of the six option cells in rows 30 and 35 and writes a matching code to both
        /// Y30 and Z30. The choice comes from TieuMucHachToanVal and, for three of the values, from
        /// the misaren box.
        /// </summary>
        private void BindDMNN(SheetView sViewTK, HTKKPeriodInfo periodInfo)
        {
            try
            {
                // A null value leaves every option and code cell untouched. An unmatched string
                // does the same through the default case.
                if (periodInfo.TieuMucHachToanVal != null)
                {
                    switch (periodInfo.TieuMucHachToanVal)
                    {
                        // For values "1", "3" and "2", the code depends on the misaren checkbox. The
                        // cast throws if that cell does not hold a bool, so misaren must be set before
                        // this method runs.
                        case "1":
                            // Worked case: value "1" with misaren unchecked checks O30 and writes
                            // "3754" to Y30 and Z30. With misaren checked it writes "3753"
                            // instead.
                            sViewTK.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sViewTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = (bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value == false ? "3754" : "3753";
                            sViewTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = ((bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value == false ? "3754" : "3753");
                            break;
                        case "3":
                            sViewTK.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            // This case tests misaren == true, while cases "1" and "2" test ==
                            // false. Keep that in mind when reading which code goes with a checked
                            // box.
                            sViewTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = (bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value == true ? "3954" : "3953";
                            sViewTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = ((bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value == true ? "3954" : "3953");
                            break;
                        case "2":
                            sViewTK.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sViewTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = (bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value == false ? "3803" : "3804";
                            sViewTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = ((bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value == false ? "3803" : "3804");
                            break;
                        // For values "4", "6" and "5", the code is fixed and does not look at misaren.
                        case "4":
                            sViewTK.Cells[CellId_O35[1], CellId_O35[0]].Value = true;
                            sViewTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3753";
                            sViewTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3753";
                            break;
                        case "6":
                            sViewTK.Cells[CellId_P35[1], CellId_P35[0]].Value = true;
                            sViewTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3954";
                            sViewTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3954";
                            break;
                        case "5":
                            sViewTK.Cells[CellId_Q35[1], CellId_Q35[0]].Value = true;
                            sViewTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3804";
                            sViewTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3804";
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region event cell change
        /// <summary>
        /// Handles a changed cell on sheet 0. iRow and iCol are compared against the zero-based ids
        /// plus one, so they are one-based, the same numbering the AV82-style formula references
        /// use. A currency change rewrites every formula through ReCalculate. An edit in column AV
        /// rewrites only the formulas whose input rows include the edited row.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                // The formula logic runs only when sheet 0 is active, but the cell-type save at
                // the end runs for any sheet.
                int sheetIdx = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                if (sheetIdx == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    // ct42 is the gross amount in AV82 minus the deductions, clamped at zero. For
                    // example, AV82 = 100 with deductions summing to 120 gives 0 rather than -20.
                    String sql_ct42 = "IF(AV82-AV83-AV84-AV85-AV86-AV87-AV89-AV90 >0,AV82-AV83-AV84-AV85-AV86-AV87-AV89-AV90,0)";
                    if ((bool)sViewTK.Cells[CellId_psc[1], CellId_psc[0]].Value == true)
                        sql_ct42 = "IF(AV82-AV83-AV84-AV87-AV88-AV90 >0,AV82-AV83-AV84-AV87-AV88-AV90,0)";
                    // These defaults round to 2 decimals. Each block below swaps in the
                    // whole-number version when BG_69 holds "VND".
                    String sql_ct44 = "ROUND(AV91*AV92/100,2)";
                    String sql_ct45 = "IF(AV91-AV93>0,AV91-AV93,0)";
                    String sql_ct47 = "ROUND(AV94*AV95/100,2)";
                    String sql_ct49 = "ROUND(AV96*1.5/100,2)";
                    String sql_ct50 = "AV96+AV97-AV98";
                    String sql_ct53 = "ROUND(AV100*(AV96-AV98)/100,2)";
                    String sql_ct54 = "ROUND(AV101*(AV96-AV98)/100,2)";
                    String sql_ct61 = "IF(AV106-AV109-AV110>0,AV106-AV109-AV110,0)";
                    String sql_ct63 = "ROUND(AV111*AV112/100,2)";
                    String sql_ct66 = "ROUND(AV113 * AV114 / 100, 2)";
                    String sql_ct67 = "ROUND(AV113 * AV115 / 100, 2)";

                    // Fires when the edit is on the currency name cell O_69. The unit code is
                    // still read from BG_69.
                    if ((CellId_LoaiTien[1] + 1) == iRow && (CellId_LoaiTien[0] + 1) == iCol)
                    {
                        // Bắt đầu binding giao dien khi chuyển đổi đơn vị tiền
                        String lstCellId = "AV_82###AV_83###AV_84###AV_85###AV_86###AV_87###AV_88###AV_89###AV_90###AV_91###AV_93###AV_94###AV_96###AV_97###AV_98###AV_99###AV_102###AV_103###AV_106###AV_107###AV_108###AV_109###AV_110###AV_111###AV_113###AV_116###AV_117";

                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sViewTK, lstCellId, maLoaiTien);

                        // Rewrites all twelve formulas at once, because every one of them depends
                        // on the unit's rounding.
                        ReCalculate(sViewTK, maLoaiTien);
                    }

                    // Rows 82 to 90 are ct42's inputs. An edit there resets its formula, so a
                    // change to psc after load is picked up at the next edit.
                    if (82 <= iRow && iRow <= 90 && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        sViewTK.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = sql_ct42;
                    }
                    // Each range below covers every row that feeds a formula, directly or through
                    // an earlier result. For example, an edit in AV92 misses ct42 (row 92 is above
                    // 90) but resets ct44, ct45, ct47, ct49, ct50, ct53 and ct54, and none of the
                    // formulas for rows 106 to 117.
                    if (82 <= iRow && iRow <= 92 && (CellId_ct44[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct44 = "ROUND(AV91*AV92/100,0)";
                        }
                        sViewTK.Cells[CellId_ct44[1], CellId_ct44[0]].Formula = sql_ct44;
                    }
                    if (82 <= iRow && iRow <= 93 && (CellId_ct45[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct45 = "IF(AV91-AV93>0,AV91-AV93,0)";
                        }
                        sViewTK.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = sql_ct45;
                    }
                    // ct47 applies the rate in AV95 to AV94. For example, AV94 = 1234.5 and AV95 =
                    // 10 give 123.45, or 123 when the unit is VND.
                    if (82 <= iRow && iRow <= 95 && (CellId_ct47[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct47 = "ROUND(AV94*AV95/100,0)";
                        }
                        sViewTK.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = sql_ct47;
                    }
                    // CellId_ct42[0] is the AV column, the same column as every other formula
                    // cell, so this still checks that the edit is in column AV.
                    if (82 <= iRow && iRow <= 97 && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct49 = "ROUND(AV96*1.5/100,0)";
                        }
                        // ct49 is a fixed 1.5 percent of AV96. For example, AV96 = 2000 gives 30.
                        sViewTK.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = sql_ct49;
                    }
                    if (82 <= iRow && iRow <= 98 && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct50 = "AV96+AV97-AV98";
                        }
                        sViewTK.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = sql_ct50;
                    }
                    // Row 99 is ct50's own result cell, and ct53 reads AV96 and AV98 directly, so
                    // an edit there is not an input of ct53.
                    if (82 <= iRow && iRow <= 100 && iRow != 99 && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct53 = "ROUND(AV100*(AV96-AV98)/100,0)";
                        }
                        sViewTK.Cells[CellId_ct53[1], CellId_ct53[0]].Formula = sql_ct53;
                    }
                    // ct54 takes its rate from row 101 instead of row 100, so it reacts to row 101
                    // and skips rows 99 and 100.
                    if ((82 <= iRow && iRow <= 98 || iRow == 101) && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct54 = "ROUND(AV101*(AV96-AV98)/100,0)";
                        }
                        sViewTK.Cells[CellId_ct54[1], CellId_ct54[0]].Formula = sql_ct54;
                    }
                    // The second block, rows 106 to 117, forms its own chain. ct61 feeds ct63,
                    // ct63 feeds ct66 and ct67, and each later condition lists its predecessors'
                    // rows plus its own rate row.
                    if ((iRow == 106 || iRow == 109 || iRow == 110) && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct61 = "IF(AV106-AV109-AV110>0,AV106-AV109-AV110,0)";
                        }
                        sViewTK.Cells[CellId_ct61[1], CellId_ct61[0]].Formula = sql_ct61;
                    }
                    if ((iRow == 106 || iRow == 109 || iRow == 110 || iRow == 111 || iRow == 112) && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct63 = "ROUND(AV111*AV112/100,0)";
                        }
                        sViewTK.Cells[CellId_ct63[1], CellId_ct63[0]].Formula = sql_ct63;
                    }
                    if ((iRow == 106 || iRow == 109 || iRow == 110 || iRow == 111 || iRow == 112 || iRow == 113 || iRow == 114) && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct66 = "ROUND(AV113 * AV114 / 100, 0)";
                        }
                        sViewTK.Cells[CellId_ct66[1], CellId_ct66[0]].Formula = sql_ct66;
                    }
                    if ((iRow == 106 || iRow == 109 || iRow == 110 || iRow == 111 || iRow == 112 || iRow == 113 || iRow == 115) && (CellId_ct42[0] + 1) == iCol)
                    {
                        String maLoaiTien = sViewTK.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            sql_ct67 = "ROUND(AV113 * AV115 / 100, 0)";
                        }
                        sViewTK.Cells[CellId_ct67[1], CellId_ct67[0]].Formula = sql_ct67;
                    }
                }
                // Records the sheet's cell types after any formula changes made above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Builds the twelve formula strings for the given unit code and writes them all.
        /// CellChange_0 calls it when the currency changes. The psc-dependent ct42 choice is
        /// repeated here.
        /// </summary>
        private void ReCalculate(SheetView sViewTK, String maLoaiTien)
        {
            try
            {
                String sql_ct42 = "IF(AV82-AV83-AV84-AV85-AV86-AV87-AV89-AV90 >0,AV82-AV83-AV84-AV85-AV86-AV87-AV89-AV90,0)";
                // Mirrors the psc choice used in CellChange_0. If the two ct42 definitions drift
                // apart, the value changes depending on which cell was edited last.
                if ((bool)sViewTK.Cells[CellId_psc[1], CellId_psc[0]].Value == true)
                    sql_ct42 = "IF(AV82-AV83-AV84-AV87-AV88-AV90 >0,AV82-AV83-AV84-AV87-AV88-AV90,0)";
                String sql_ct44 = "ROUND(AV91*AV92/100,2)";
                String sql_ct45 = "IF(AV91-AV93>0,AV91-AV93,0)";
                String sql_ct47 = "ROUND(AV94*AV95/100,2)";
                String sql_ct49 = "ROUND(AV96*1.5/100,2)";
                String sql_ct50 = "AV96+AV97-AV98";
                String sql_ct53 = "ROUND(AV100*(AV96-AV98)/100,2)";
                String sql_ct54 = "ROUND(AV101*(AV96-AV98)/100,2)";
                String sql_ct61 = "IF(AV106-AV109-AV110>0,AV106-AV109-AV110,0)";
                String sql_ct63 = "ROUND(AV111*AV112/100,2)";
                String sql_ct66 = "ROUND(AV113 * AV114 / 100, 2)";
                String sql_ct67 = "ROUND(AV113 * AV115 / 100, 2)";

                // VND amounts round to whole numbers, and every other unit keeps two decimals. For
                // example, ct44 with AV91 = 1234.5 and AV92 = 10 gives 123 for VND and 123.45
                // otherwise.
                if (maLoaiTien == "VND")
                {
                    sql_ct44 = "ROUND(AV91*AV92/100,0)";
                    sql_ct45 = "IF(AV91-AV93>0,AV91-AV93,0)";
                    sql_ct47 = "ROUND(AV94*AV95/100,0)";
                    sql_ct49 = "ROUND(AV96*1.5/100,0)";
                    sql_ct50 = "AV96+AV97-AV98";
                    sql_ct53 = "ROUND(AV100*(AV96-AV98)/100,0)";
                    sql_ct54 = "ROUND(AV101*(AV96-AV98)/100,0)";
                    sql_ct61 = "IF(AV106-AV109-AV110>0,AV106-AV109-AV110,0)";
                    sql_ct63 = "ROUND(AV111*AV112/100,0)";
                    sql_ct66 = "ROUND(AV113 * AV114 / 100, 0)";
                    sql_ct67 = "ROUND(AV113 * AV115 / 100, 0)";
                }

                // All formulas are written even when only the unit changed, so every result is
                // recomputed with the new rounding.
                sViewTK.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = sql_ct42;
                sViewTK.Cells[CellId_ct44[1], CellId_ct44[0]].Formula = sql_ct44;
                sViewTK.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = sql_ct45;
                sViewTK.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = sql_ct47;
                sViewTK.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = sql_ct49;
                sViewTK.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = sql_ct50;
                sViewTK.Cells[CellId_ct53[1], CellId_ct53[0]].Formula = sql_ct53;
                sViewTK.Cells[CellId_ct54[1], CellId_ct54[0]].Formula = sql_ct54;
                sViewTK.Cells[CellId_ct61[1], CellId_ct61[0]].Formula = sql_ct61;
                sViewTK.Cells[CellId_ct63[1], CellId_ct63[0]].Formula = sql_ct63;
                sViewTK.Cells[CellId_ct66[1], CellId_ct66[0]].Formula = sql_ct66;
                sViewTK.Cells[CellId_ct67[1], CellId_ct67[0]].Formula = sql_ct67;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Locks the cells listed in disableCell when psc is checked and resets each one to its
        /// template default. When psc is unchecked, the same cells are unlocked and keep their
        /// current values.
        /// </summary>
        private void LockUnlockCellsPSCVSP(SheetView sView, HTKKCMCSheetInfo sInfoTK)
        {
            try
            {
                // Both casts throw unless the psc and misaren cells hold bool values, so this must run
                // after AutoBindData_0 sets them.
                bool ocV = (bool)sView.Cells[CellId_psc[1], CellId_psc[0]].Value;
                bool tbV = (bool)sView.Cells[CellId_misaren[1], CellId_misaren[0]].Value;
                // AV85, AV86 and AV89 on this list are the terms the psc variant of ct42 leaves
                // out, so locking and resetting them matches that formula.
                string disableCell = "AV_85###AV_86###AV_89###AV_106###AV_107###AV_108###AV_109###AV_110###AV_111###AV_113###AV_116###AV_117###AV_118";
                string delimiter = "###";
                string enableCell = "";
                if (enableCell.Length > 0)
                {
                    string[] lstCellEnable = enableCell.Split(new string[] { delimiter }, StringSplitOptions.None);
                    for (int i = 0; i < lstCellEnable.Length; i++)
                    {
                        int[] CellId_format = GeneralFunctions.ArrayCellId(lstCellEnable[i]);

                        sView.Cells[CellId_format[1], CellId_format[0]].Locked = tbV;
                        if (tbV == true)
                        {
                            HTKKCMCCellInfo cell = sInfoTK.StaticCells.Find(x => x.CellTemplate.RowIndex == CellId_format[1] + 1 && x.CellTemplate.ColIndex == CellId_format[0] + 1);
                            sView.Cells[CellId_format[1], CellId_format[0]].Value = cell.DefaultValue;
                        }
                    }
                }
                // ocV is the psc value. Each listed cell's Locked flag is set to it directly.
                if (disableCell.Length > 0)
                {
                    string[] lstCellLock = disableCell.Split(new string[] { delimiter }, StringSplitOptions.None);
                    for (int i = 0; i < lstCellLock.Length; i++)
                    {
                        int[] CellId_format = GeneralFunctions.ArrayCellId(lstCellLock[i]);
                        sView.Cells[CellId_format[1], CellId_format[0]].Locked = ocV;
                        if (ocV == true)
                        {
                            // StaticCells stores one-based row and column indexes, hence the plus
                            // one. Each listed cell needs a matching entry, otherwise reading
                            // DefaultValue throws.
                            HTKKCMCCellInfo cell = sInfoTK.StaticCells.Find(x => x.CellTemplate.RowIndex == CellId_format[1] + 1 && x.CellTemplate.ColIndex == CellId_format[0] + 1);
                            sView.Cells[CellId_format[1], CellId_format[0]].Value = cell.DefaultValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region event Button Click
        /// <summary>
        /// Keeps the filer box (S_57) and the agent box (AC_57) from both being checked. Unlike
        /// CellChange_0, idxRow and idxCol are compared with the zero-based ids directly.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean treats a null cell value as false, so an empty box
                        // never clears the other one.
                        bool vNoi = Convert.ToBoolean(sViewTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        // Only checking a box clears the other. Unchecking leaves both empty,
                        // which check2 in Validate_0 then flags when an agent tax code exists.
                        if (vNoi == true) sViewTK.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool vNoi = Convert.ToBoolean(sViewTK.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (vNoi == true) sViewTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Validate

        /// <summary>
        /// Runs Validate_0 first, then returns false if tab 0 or tab 1 is pink. The levelWarning
        /// colors are applied only when the method gets past that check.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // When the first sheet's info is null, no validation runs and only the existing
                // tab colors are checked.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // A pink tab 0 or tab 1 fails at once, before levelWarning is applied.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                // levelWarning maps a sheet index to a level. It can turn a later tab pink, and
                // the method still returns true in that case.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int level = item.Value;
                    // Level 2 forces pink. Level 1 turns a white tab yellow and leaves pink or
                    // yellow as they are. Any other level resets the tab to white.
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs four checks on sheet 0, marking each failing cell pink with a message, then colors
        /// tab 0 pink if any check failed and white otherwise. Each check clears its own earlier
        /// marks when it passes, so a repeat run removes stale marks.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                // Only the values 0 and 2 are assigned below, so tab 0 ends up either white or
                // pink.
                int warning = 0;

                // Message texts are looked up once through the E cells and reused by several
                // checks.
                String msg_E19 = HTKKFile.GetMessage(sViewTK, CellId_E19);
                String msg_E25 = HTKKFile.GetMessage(sViewTK, CellId_E25);
                String msg_E31 = HTKKFile.GetMessage(sViewTK, CellId_E31);
                String msg_E32 = HTKKFile.GetMessage(sViewTK, CellId_E32);
                String msg_E33 = HTKKFile.GetMessage(sViewTK, CellId_E33);
                String msg_mst_DV = HTKKFile.GetMessage(sViewTK, CellId_E13);

                // Convert.ToBoolean turns a null value into false, so an unset box counts as
                // unchecked.
                bool ct20_donvi = Convert.ToBoolean(sViewTK.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool ct20_daily = Convert.ToBoolean(sViewTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                // Direct casts are used here, unlike Convert.ToBoolean for the ct20 cells above,
                // so a non-bool value in psc or misaren throws.
                bool misaren = (bool)sViewTK.Cells[CellId_misaren[1], CellId_misaren[0]].Value;
                bool psc = (bool)sViewTK.Cells[CellId_psc[1], CellId_psc[0]].Value;
                String msg;

                // check1.
                if (((misaren == true && psc == true) || (misaren == false && psc == false)))
                {
                    msg = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_34"));
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_misaren[1], CellId_misaren[0], msg);
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_psc[1], CellId_psc[0], msg);
                    warning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sViewTK, CellId_misaren[1], CellId_misaren[0]);
                    HTKKFile.RemoveValidate(sViewTK, CellId_psc[1], CellId_psc[0]);
                }

                //check2.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Applies only when an agent tax code exists. Both boxes checked uses the E25
                    // message, neither checked uses the E19 message, and exactly one checked
                    // clears both marks.
                    if (ct20_donvi == true && ct20_daily == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], msg_E25);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], msg_E25);
                        warning = 2;
                    }
                    else if (ct20_donvi == false && ct20_daily == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], msg_E19);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], msg_E19);
                        warning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    // Without an agent tax code, the two boxes are never marked, whatever their
                    // values.
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                /* check mst 20 so*/
                //Validate MST Đại lí thuế

                int[] cellId = GeneralFunctions.ArrayCellId("V_49");
                // V_49 is checked with ValidateBase.CheckMaSoThue only when it has text. An empty
                // cell passes.
                String value = sViewTK.Cells[cellId[1], cellId[0]].Text;
                // The old mark is cleared before the check, so a value that now passes or is empty
                // leaves the cell unmarked.
                HTKKFile.RemoveValidate(sViewTK, cellId[1], cellId[0]);
                if (!string.IsNullOrEmpty(value))
                {
                    if (!ValidateBase.CheckMaSoThue(value))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, cellId[1], cellId[0], msg_mst_DV);
                        warning = 2;
                    }
                }

                //check 21, 23, 24   kiểm tra thông tin người giám dốc 
                int[] giamdoc = new int[] { 78, 79, 80, 81 };
                // Each of AN_78 to AN_81 must be non-empty. Every blank cell is marked separately
                // with the E19 message.
                for (int i = 0; i < giamdoc.Length; i++)
                {
                    int[] giamdocCell = GeneralFunctions.ArrayCellId("AN_" + giamdoc[i]);
                    HTKKFile.RemoveValidate(sViewTK, giamdocCell[1], giamdocCell[0]);
                    String giamdocV = sViewTK.Cells[giamdocCell[1], giamdocCell[0]].Text;
                    if (String.IsNullOrEmpty(giamdocV))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, giamdocCell[1], giamdocCell[0], msg_E19);
                        warning = 2;
                    }
                }

                // Tab 0 reflects only this sheet's checks. isValidDuLieuTK reads the color set
                // here right after this call.
                if (warning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warning == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
