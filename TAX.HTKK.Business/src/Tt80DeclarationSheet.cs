/*
 * Drives one sheet of a tax declaration held in a FarPoint spreadsheet. It fills cells when the
 * form is bound, reacts to cell edits and checkbox clicks, and validates entered data before the
 * tab colours are settled. Every cell is addressed through a "column_row" string that
 * GeneralFunctions.ArrayCellId turns into an array, with element 1 used as the row and element 0
 * as the column. AutoBindData_0 sets the starting state, CellChange_0 rewrites the AV69..AV73
 * formulas for the chosen currency, and ButtonClick_0 keeps paired checkboxes and the AM29 lock in
 * step. isValidDuLieuTK runs Validate_0, which marks bad cells pink and colours tab 0, then folds
 * in the caller's warning levels.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Entity;



namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond the cell address strings, and every method works on Sheets[0] of the
    /// spreadsheet passed in, so one instance can serve repeated calls.
    /// </summary>
    public class Tt80DeclarationSheet
    {
        #region Khoi Tao Bien
        /// <summary>
        /// Bien Button
        /// </summary>
        private string cellId_O30 = "O_30";
        /// <summary>
        /// The three accounting-code checkboxes O30, P30 and Q30 match the TieuMucHachToanVal
        /// values "1", "3" and "2" in AutoBindData_0.
        /// </summary>
        private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        /// <summary>
        /// Each getter parses its address again on every read, and callers pass element 1 as the
        /// row and element 0 as the column, as in Tabs.Cells[CellId_P30[1], CellId_P30[0]].
        /// </summary>
        private string cellId_P30 = "P_30";
        private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        private string cellId_Q30 = "Q_30";
        private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }

        /// <summary>
        /// These four cells on row 31 receive the sub-item codes chosen by the accounting-code
        /// switch in AutoBindData_0.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        private int[] CellId_Y31 { get { return GeneralFunctions.ArrayCellId("Y_31"); } }
        private int[] CellId_Z31 { get { return GeneralFunctions.ArrayCellId("Z_31"); } }
        private int[] CellId_AA31 { get { return GeneralFunctions.ArrayCellId("AA_31"); } }

        /// <summary>
        /// Receives PeriodInfo.LanXuatBan as text when the sheet is bound.
        /// </summary>
        private string cellId_AF23 = "AF_23"; private int[] CellId_AF23 { get { return GeneralFunctions.ArrayCellId(cellId_AF23); } }

        /// <summary>
        /// Y28 (ct08) and AS28 (ct09) are the paired checkboxes that ButtonClick_0 keeps in step.
        /// AM29 (ct10) is the date field whose lock follows AS28.
        /// </summary>
        private string cellId_ct08 = "Y_28"; private int[] CellId_ct08 { get { return GeneralFunctions.ArrayCellId(cellId_ct08); } }
        private string cellId_ct09 = "AS_28"; private int[] CellId_ct09 { get { return GeneralFunctions.ArrayCellId(cellId_ct09); } }

        /// <summary>
        /// Q51 (unit) and Y51 (agent) are the declarant-type checkboxes. ButtonClick_0 clears one
        /// when the other is checked, and Validate_0 demands exactly one when an agent tax ID is
        /// present.
        /// </summary>
        private string cellId_ct20_donvi = "Q_51"; private int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }
        private string cellId_ct20_daily = "Y_51"; private int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }



        private string cellId_ct10 = "AM_29"; private int[] CellId_ct10 { get { return GeneralFunctions.ArrayCellId(cellId_ct10); } }

        /// <summary>
        /// Each result cell in AV69..AV73 has a matching BG cell on the same row. CellChange_0
        /// rewrites the AV formulas when the currency or an input changes.
        /// </summary>
        private int[] CellId_ct38 { get { return GeneralFunctions.ArrayCellId("AV_69"); } }
        private int[] CellId_ct38_CThuc { get { return GeneralFunctions.ArrayCellId("BG_69"); } }

        private int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId("AV_70"); } }
        private int[] CellId_ct39_CThuc { get { return GeneralFunctions.ArrayCellId("BG_70"); } }

        private int[] CellId_ct40 { get { return GeneralFunctions.ArrayCellId("AV_71"); } }
        private int[] CellId_ct40_CThuc { get { return GeneralFunctions.ArrayCellId("BG_71"); } }

        private int[] CellId_ct41 { get { return GeneralFunctions.ArrayCellId("AV_72"); } }
        private int[] CellId_ct41_CThuc { get { return GeneralFunctions.ArrayCellId("BG_72"); } }

        private int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId("AV_73"); } }
        private int[] CellId_ct42_CThuc { get { return GeneralFunctions.ArrayCellId("BG_73"); } }

        /// <summary>
        /// Currency selector. CellChange_0 reacts when this cell is edited, and AutoBindData_0
        /// locks it for declarations whose LoaiToKhai is "B".
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_55"); } }
        /// <summary>
        /// Its text is taken as the currency name. It is passed to changFormatCell for AV66..AV74
        /// and compared with "VND" to choose formulas that round to whole units instead of two
        /// decimals.
        /// </summary>
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_55"); } }


        //Các biến thông tin chính xử lý merrsage box        
        private string cellId_E13 = "E_13"; private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId(cellId_E13); } }
        /// <summary>
        /// The E column holds message texts that Validate_0 reads from the sheet itself, so
        /// editing these cells changes the warnings shown.
        /// </summary>
        private string cellId_E19 = "E_19"; private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId(cellId_E19); } }
        /// <summary>
        /// Validate_0 uses the E19 text for empty required cells, the E25 text for conflicting
        /// declarant boxes and the E13 text for a rejected agent tax code.
        /// </summary>
        private string cellId_E25 = "E_25"; private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId(cellId_E25); } }
        private string cellId_E28 = "E_28"; private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId(cellId_E28); } }
        private string cellId_E29 = "E_29"; private int[] CellId_E29 { get { return GeneralFunctions.ArrayCellId(cellId_E29); } }
        private string cellId_E31 = "E_31"; private int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId(cellId_E31); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }

        #endregion



        #region Các Ham Su Kien
        /// <summary>
        /// Ham Auto Bind Data
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                #region Xu ly Data cho TK
                // All writes go to the first sheet and to the entry at index 0 of
                // ToKhaiInfo.SheetInfos, which must exist.
                int shIndex = 0;
                FarPoint.Win.Spread.SheetView Tabs = winFpSpread.Sheets[shIndex];
                HTKKCMCSheetInfo SheetInfos0 = ToKhaiInfo.SheetInfos[0];

                //Tab 01
                Tabs.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;

                // A null value, or one other than "1", "2" or "3", leaves the three checkboxes and
                // the X31..AA31 codes as loaded. Each case checks one box and writes four fixed
                // code strings; for example "3" checks P30 and writes 3951, 3955, 3956 and 3952
                // into X31, Y31, Z31 and AA31. The other two boxes are not cleared here.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            Tabs.Cells[CellId_O30[1], CellId_O30[0]].Value = true;

                            Tabs.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            Tabs.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3755";
                            Tabs.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3756";
                            Tabs.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3752";
                            break;
                        case "3":
                            Tabs.Cells[CellId_P30[1], CellId_P30[0]].Value = true;

                            Tabs.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            Tabs.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3955";
                            Tabs.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3956";
                            Tabs.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3952";
                            break;
                        case "2":
                            Tabs.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;

                            Tabs.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            Tabs.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3805";
                            Tabs.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3806";
                            Tabs.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3802";
                            break;

                    }

                }


                //Ngay Lam tho Kho khan
                bool isValidColor = Convert.ToBoolean(Tabs.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                // Convert.ToBoolean gives false for a null cell value, so an empty AS28 counts as
                // unchecked. When AS28 is checked, any formula in AM29 is removed and the cell is
                // opened for a date. When it is unchecked, AM29 is locked but keeps its content.
                // ButtonClick_0 follows the same lock rule.
                if (isValidColor)
                {
                    Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].ResetFormula();
                    Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }
                else
                    Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;

                // With no agent tax ID, both declarant checkboxes are set through
                // ChangeValueCell with an empty value and the false flags, instead of being left
                // as loaded.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(Tabs, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(Tabs, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // With an agent tax ID, Y51 is checked by default only when the sheet is not
                    // being read from a data file; otherwise the loaded value is left as it is.
                    if (!SheetInfos0.IsReadDataFile)
                        Tabs.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                // The cell addresses are joined with "###". changFormatCell gets this list and the
                // currency text from BG55, the same call CellChange_0 makes when P55 changes.
                string formulaTruocThue = "AV_66###AV_67###AV_68###AV_69###AV_70###AV_71###AV_72###AV_73###AV_74";
                string tenLoaiTien = Tabs.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(Tabs, formulaTruocThue, tenLoaiTien);



                // Only the lock is set here; for any other declaration type P55 keeps its current
                // lock state.
                if(PeriodInfo.LoaiToKhai == "B")
                {
                    Tabs.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                #endregion

                // Called after every bind step above, so it sees the final state of the sheet.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception oEx)
            {
                // Logs under the method name, then rethrows so the caller still sees the failure.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, oEx);
                throw oEx;
            }

        }

        /// <summary>
        /// Ham Xử lý khi thay đổi giá trị CellChange_0
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only edits made while sheet 0 is active are handled, but the
                // SaveAllCellTypeOfSheet call at the end runs whatever sheet is active.
                int shIdx = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfo0 = ToKhaiInfo.SheetInfos[0];

                if (shIdx == 0)
                {
                    FarPoint.Win.Spread.SheetView Tabs = winFpSpread.Sheets[0];

                    // t7 goes to AV69, t8 to AV70, t9 to AV71, t10 to AV72 and t11 to AV73, so
                    // AV69 shows AV70 when that is positive and AV71 otherwise. These defaults
                    // round to two decimals.
                    string formula_t7 = "IF(AV70>0,AV70,AV71)";
                    // Worked: AV63=10, AV64=140, AV65=100 gives 120 < 140 <= 150, so t8 =
                    // 0.5*(140-120)*10 = 100, while t9, t10 and t11 give 0 because 140 is not
                    // above 150.
                    string formula_t8 = "IF(AND(1.2*AV65<AV64,1.5*AV65>=AV64),ROUND(0.5*(AV64-1.2*AV65)*AV63,2),0)";
                    string formula_t9 = "IF(AV64>AV65*1.5,AV72+AV73,0)";
                    // Worked: AV63=10, AV64=200, AV65=100 passes the 150 threshold, so t10 =
                    // 0.5*(150-120)*10 = 150, t11 = 0.6*(200-150)*10 = 300, t9 in AV71 = 150+300 =
                    // 450, t8 = 0, and t7 in AV69 shows 450 because AV70 is 0.
                    string formula_t10 = "IF(AV64>AV65*1.5,ROUND(0.5*(1.5*AV65-1.2*AV65)*AV63,2),0)";
                    string formula_t11 = "IF(AV64>AV65*1.5,ROUND(0.6*(AV64-1.5*AV65)*AV63,2),0)";
                    // iRow and iCol are compared with the stored indices plus one, so they count
                    // one higher than the indices used with Tabs.Cells. A currency change
                    // reformats AV66..AV74 and rewrites all five result formulas.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        //Tinh lại tổng tiền theo 
                        string formulaTruocThue = "AV_66###AV_67###AV_68###AV_69###AV_70###AV_71###AV_72###AV_73###AV_74";
                        string tenLoaiTien = Tabs.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(Tabs, formulaTruocThue, tenLoaiTien);

                        //Neu là đồng, thì không có số thập phân
                        if (tenLoaiTien == "VND")
                        {
                            formula_t7 = "IF(AV70>0,AV70,AV71)";
                            formula_t8 = "IF(AND(1.2*AV65<AV64,1.5*AV65>=AV64),ROUND(0.5*(AV64-1.2*AV65)*AV63,0),0)";
                            formula_t9 = "IF(AV64>AV65*1.5,AV72+AV73,0)";
                            formula_t10 = "IF(AV64>AV65*1.5,ROUND(0.5*(1.5*AV65-1.2*AV65)*AV63,0),0)";
                            formula_t11 = "IF(AV64>AV65*1.5,ROUND(0.6*(AV64-1.5*AV65)*AV63,0),0)";

                        }

                        Tabs.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = formula_t7;
                        Tabs.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = formula_t8;
                        Tabs.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = formula_t9;
                        Tabs.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = formula_t10;
                        Tabs.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = formula_t11;

                    }

                    // An edit in column AV at rows 63 to 65, the inputs AV63..AV65, rewrites AV70
                    // and AV73 with the precision for the current currency. The column comes from
                    // CellId_ct39, which lies in AV like every result cell.
                    if (iRow >= 63 && iRow <= 65 && CellId_ct39[0] + 1 == iCol)
                    {
                        string tenLoaiTien = Tabs.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                        //Neu là đồng, thì không có số thập phân
                        if (tenLoaiTien == "VND")
                        {
                            formula_t8 = "IF(AND(1.2*AV65<AV64,1.5*AV65>=AV64),ROUND(0.5*(AV64-1.2*AV65)*AV63,0),0)";
                            formula_t11 = "IF(AV64>AV65*1.5,ROUND(0.6*(AV64-1.5*AV65)*AV63,0),0)";
                        }

                        Tabs.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = formula_t8;

                        Tabs.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = formula_t11;

                    }

                    // AV72 is rewritten only for edits in rows 63 and 65.
                    if ((iRow == 63 || iRow == 65) && CellId_ct41[0] + 1 == iCol)
                    {

                        string tenLoaiTien = Tabs.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                        //Neu là đồng, thì không có số thập phân
                        if (tenLoaiTien == "VND")
                        {
                            formula_t10 = "IF(AV64>AV65*1.5,ROUND(0.5*(1.5*AV65-1.2*AV65)*AV63,0),0)";
                        }

                        Tabs.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = formula_t10;



                    }

                    // AV71 sums AV72 and AV73, so its formula is also rewritten when those rows
                    // change, besides rows 63 to 65.
                    if ((iRow >= 63 && iRow <= 65 || iRow >= 72 && iRow <= 73) && CellId_ct39[0] + 1 == iCol)
                    {
                        //Neu là đồng, thì không có số thập phân
                        string tenLoaiTien = Tabs.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (tenLoaiTien == "VND")
                        {
                            formula_t9 = "IF(AV64>AV65*1.5,AV72+AV73,0)";
                        }

                        Tabs.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = formula_t9;



                    }

                    // AV69 chooses between AV70 and AV71, so rows 71 to 73 are included as well.
                    // The row blocks are checked independently, so an edit in row 63 runs all four
                    // in turn.
                    if ((iRow >= 63 && iRow <= 65 || iRow >= 71 && iRow <= 73) && CellId_ct39[0] + 1 == iCol)
                    {
                        //Neu là đồng, thì không có số thập phân
                        string tenLoaiTien = Tabs.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (tenLoaiTien == "VND")
                        {
                            formula_t7 = "IF(AV70>0,AV70,AV71)";
                        }

                        Tabs.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = formula_t7;



                    }



                }



                // Called after any formula rewrite, so the saved cell types include the changes
                // made above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, oEx);
                throw oEx;
            }
        }

        /// <summary>
        /// Ham Xử lý khi click button trên spreadsheet
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {

                // idxRow and idxCol are compared directly with the stored indices, unlike
                // CellChange_0, which adds one.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView Tabs = winFpSpread.Sheets[0];

                    // Both checkbox values are read before any change made here. A null value
                    // counts as unchecked.
                    bool isLamThoCNghiep = Convert.ToBoolean(Tabs.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool isLamThoKhoKhan = Convert.ToBoolean(Tabs.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                    // A click on Y28 sets AS28 to the opposite of the value read from Y28. AS28
                    // checked unlocks AM29. AS28 cleared locks AM29 and empties it.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!isLamThoCNghiep)
                        {
                            Tabs.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            Tabs.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;

                            Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {


                        // A click on AS28 sets Y28 to the opposite of the value read from AS28.
                        // AM29 is unlocked when AS28 reads checked and locked otherwise, matching
                        // AutoBindData_0, but it is not emptied on this path.
                        if (!isLamThoKhoKhan)
                        {
                            Tabs.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;

                            Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;

                        }
                        else
                        {
                            Tabs.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;


                            Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;


                        }
                    }


                    // The declarant checks run after the Y28/AS28 handling. Checking Y51 clears
                    // Q51 and checking Q51 clears Y51. Unchecking either leaves the other
                    // unchanged, so both can end unchecked, which Validate_0 reports when an agent
                    // tax ID exists.
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        bool value_ = Convert.ToBoolean(Tabs.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (value_)
                            Tabs.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;

                        return;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool value_ = Convert.ToBoolean(Tabs.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (value_)
                            Tabs.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;

                        return;
                    }


                }
            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, oEx);
                throw oEx;
            }





        }

        #endregion

        #region Ham kiem tra tinh hop le va phat sinh so

        /// <summary>
        /// Returns false when tab 0 or tab 1 is pink after Validate_0; otherwise it applies
        /// levelWarning to the tab colours and returns true. TabStrip needs at least two tabs, and
        /// each levelWarning key must be a valid tab index.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // If SheetInfos[0] is null, Validate_0 is skipped and tab 0 keeps the colour from
                // earlier runs.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // This check runs after Validate_0, so tab 0's colour reflects this validation
                // pass. A pink tab 0 or tab 1 returns false before levelWarning is applied.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;


                int k, v;
                // Each levelWarning key is a tab index. A value of 2 makes the tab pink. A value
                // of 1 makes it yellow only when the tab is currently white; a tab already yellow
                // keeps its colour. Any other value resets it to white.
                foreach (KeyValuePair<int, int> pair in levelWarning)
                {
                    k = pair.Key;
                    v = pair.Value;
                    if (v == 2 && winFpSpread.TabStrip[k].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[k].BackColor = System.Drawing.Color.Pink;
                    else if (v == 1 && winFpSpread.TabStrip[k].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[k].BackColor = System.Drawing.Color.Yellow;
                    else if (v != 1 && v != 2)
                        winFpSpread.TabStrip[k].BackColor = System.Drawing.Color.White;
                }


                // The result is fixed before the loop, so a tab turned pink by levelWarning does
                // not make this call return false.
                return true;
            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, oEx);
                throw oEx;
            }
        }


        /// <summary>
        /// Each check either clears its cell's earlier mark with RemoveValidate or marks it pink
        /// with a message through SetNodeBackGroundPink, so a corrected cell loses its pink on the
        /// next pass. The outcome is written to the tab 0 colour, and nothing is returned.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView Tabs = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo0 = ToKhaiInfo.SheetInfos[0];
                // Each failing check assigns 2 rather than adding, so one failure or many give the
                // same pink tab; with no failure the tab becomes white.
                int cntWarning = 0;


                #region Info Validate Default
                //Lấy Info cho Valid
                string msg_notOk_notNull = HTKKFile.GetMessage(Tabs, CellId_E19);
                string msg_notOk_notRight = HTKKFile.GetMessage(Tabs, CellId_E25);
                string msg_notOk_notWrite = HTKKFile.GetMessage(Tabs, CellId_E31);
                string msg_fillDataTemple = HTKKFile.GetMessage(Tabs, CellId_E32);
                string msg_Empty = HTKKFile.GetMessage(Tabs, CellId_E33);
                string msg_NotOk_MST = HTKKFile.GetMessage(Tabs, CellId_E13);
                #endregion

                #region Validate Tab1
                //Hình thức tờ khai lần đầu, bổ sung
                bool isLXB = Convert.ToBoolean(Tabs.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool isLanDau = Convert.ToBoolean(Tabs.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                bool isDvi = Convert.ToBoolean(Tabs.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool isDly = Convert.ToBoolean(Tabs.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                // At least one of Y28 and AS28 must be checked. If neither is, both cells get the
                // empty-field message from E19.
                if (!isLXB && !isLanDau)
                {
                    
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct08[1], CellId_ct08[0], msg_notOk_notNull, 0);
                    TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct09[1], CellId_ct09[0], msg_notOk_notNull, 0);
                    cntWarning = 2;

                }
                else
                {
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct08[1], CellId_ct08[0], false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct09[1], CellId_ct09[0], false);
                }



                //Làm thợ kho khan                                        
                string date = ""; DateTime date2;
                // AM29's mark is cleared in all cases, so when AS28 is unchecked the date goes
                // unchecked and no earlier mark remains.
                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct10[1], CellId_ct10[0], false);
                if (isLanDau)
                {
                    date = Tabs.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                    // An empty text or the placeholder "../../...." counts as no date. Any other
                    // text must pass HTKKFormater.IsDateTime with the pattern dd/MM/yyyy, or the
                    // cell gets message "0071".
                    if (string.IsNullOrEmpty(date) || date.Equals("../../...."))
                    {
                      
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct10[1], CellId_ct10[0], msg_notOk_notNull, 0);
                        cntWarning = 2;
                    }
                    else if (!HTKKFormater.IsDateTime(date, "dd/MM/yyyy", out date2))
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"), 0);
                        cntWarning = 2;
                    }

                }

                //Don vi hay đại lý
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isDvi && isDly)
                    {
                       
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct20_daily[1], CellId_ct20_daily[0], msg_notOk_notRight, 0);
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct20_donvi[1], CellId_ct20_donvi[0], msg_notOk_notRight, 0);
                        cntWarning = 2;
                    }
                    else if (!isDvi && !isDly)
                    {                       
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct20_daily[1], CellId_ct20_daily[0], msg_notOk_notNull, 0);
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_ct20_donvi[1], CellId_ct20_donvi[0], msg_notOk_notNull, 0);
                        cntWarning = 2;
                    }
                    else
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);

                    }
                }
                else
                {
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                }

                //Ma so thue dai ly
                int[] CellId_X49 = GeneralFunctions.ArrayCellId("X_49");                
                // X49 is optional: an empty cell passes, and any other text must pass
                // ValidateBase.CheckMaSoThue, or it gets the E13 message.
                string mst_cty_dly = Tabs.Cells[CellId_X49[1], CellId_X49[0]].Text;
                TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellId_X49[1], CellId_X49[0], false);
                if(!string.IsNullOrEmpty(mst_cty_dly))
                {
                    if (! ValidateBase.CheckMaSoThue(mst_cty_dly) )
                    {
                        
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellId_X49[1], CellId_X49[0], msg_NotOk_MST, 0);
                        cntWarning = 2;
                    }
                }
                

                //Them theo NQL 2016
                int[] indexPerson = new int[] { 59, 60, 61, 64 };
                for (int i = 0; i < indexPerson.Length; i++)
                {
                    int[] CellIdTNghiep = GeneralFunctions.ArrayCellId("AN_" + indexPerson[i]);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(Tabs, CellIdTNghiep[1], CellIdTNghiep[0], false);
                    string valueTNghiep = Tabs.Cells[CellIdTNghiep[1], CellIdTNghiep[0]].Text;
                    if (string.IsNullOrEmpty(valueTNghiep))
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(Tabs, CellIdTNghiep[1], CellIdTNghiep[0],msg_notOk_notNull, 0);
                        cntWarning = 2;
                    }
                }

                #endregion
                //Kiểm tra set màu cho tabs

                if (cntWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (cntWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;


            }
            catch (Exception oEx)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, oEx);
                throw oEx;
            }
        }

        #endregion
    }
}
