/*
 * Drives a one-sheet currency declaration on a FarPoint spread. AutoBindData_0 fills and formats
 * sheet 0. CellChange_0 and ButtonClick_0 react to edits. isValidDuLieuTK runs Validate_0 and
 * turns the tab colours into a pass or fail. Cell addresses are kept as letter_row strings, and
 * GeneralFunctions.ArrayCellId turns them into arrays used as Cells[element 1, element 0], that is
 * row then column. The text in BL_61 is read as the currency code and acts as the shared switch:
 * it picks the number format of AW_65 to AW_67, and the tolerance and message used when Validate_0
 * compares AW_67 with BI_67.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds only cell addresses. All cell reads and writes go through sheet 0 of the spread passed
    /// in, paired with ToKhaiInfo.SheetInfos[0].
    /// </summary>
    public class CurrencyReportForm251
    {
        #region Thuộc tính các cell
        /// <summary>
        /// Address strings of the two tick boxes on row 48, the donvi box at S_48 and the daily box
        /// at AC_48, which ButtonClick_0 and Validate_0 treat as a pair.
        /// </summary>
        string cellId_ct16_donvi = "S_48";
        string cellId_ct16_daily = "AC_48";

        /// <summary>
        /// Each access parses the address again into a new array, so callers never share or alter
        /// one array.
        /// </summary>
        private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(this.cellId_ct16_donvi); } }
        private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(this.cellId_ct16_daily); } }
        /// <summary>
        /// O_61 is the cell whose edit triggers reformatting in CellChange_0; the Text of BL_61 is
        /// what every method compares with "VND".
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("O_61"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BL_61"); } }
        /// <summary>
        /// AW_67 is the total cell: CellChange_0 writes its formula and Validate_0 checks its value
        /// against BI_67.
        /// </summary>
        private int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId("AW_67"); } }
      
        /// <summary>
        /// Unlike the properties above, these two arrays are parsed once, when the object is
        /// created; AutoBindData_0 writes the settlement name and code into them.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");


        /// <summary>
        /// Addresses passed with the sheet to HTKKFile.GetMessage to obtain the warning texts that
        /// Validate_0 attaches to flagged cells.
        /// </summary>
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        #endregion

        /// <summary>
        /// Three amount cells joined by ###, handed whole to changFormatCell so all three take the
        /// format for the current currency code together.
        /// </summary>
        String cellFormat = "AW_65###AW_66###AW_67";

        /// <summary>
        /// Prepares sheet 0 in a fixed order, calling SaveAllCellTypeOfSheet last so it receives
        /// the sheet after the tick boxes, settlement fields, formats and lock have been set.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView svSheetDefault = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                // Kiem tra Don vi phu thuoc, Dai ly thue
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax ID, both tick boxes are cleared, so
                    // validation later has nothing to flag.
                    GeneralFunctions.ChangeValueCell(svSheetDefault, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(svSheetDefault, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // With an agent tax ID, the daily box is ticked only while IsReadDataFile is
                    // false, so a value that came with a read data file is left as it was.
                    if (!SheetInfo.IsReadDataFile)
                        svSheetDefault.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                // Settlement name and code are copied only when a settlement code exists;
                // otherwise H_30 and I_30 keep what they already hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    svSheetDefault.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    svSheetDefault.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

                // Uses the displayed Text of BL_61. An empty or non-VND code is passed on
                // unchanged, and changFormatCell decides the format.
                String maLoaiTien = svSheetDefault.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(svSheetDefault, this.cellFormat, maLoaiTien);
                // Declaration type "B" locks the currency cell O_61; other types leave its Locked
                // flag as it was.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    svSheetDefault.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                // Sheet 0 and its SheetInfo are passed together; index 0 matches the sheet edited
                // above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception e)
            {
                // The exception is logged under this method's name and thrown again, so the caller
                // still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0. The address indexes are shifted by one before they are
        /// compared with iRow and iCol, while rows 65 and 66 are compared as written. Either
        /// trigger rewrites AW_67's formula as AW65+AW66, whatever the currency code is.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                if (idxSheet == 0)
                {
                    SheetView sheetDefault = winFpSpread.Sheets[0];
                    String cong
                        = "AW65+AW66";
                    String maLoaiTien;
                    // Edit of the currency cell: the three amounts are reformatted for the new
                    // code first, then the total formula is set again.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        maLoaiTien = sheetDefault.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetDefault, this.cellFormat, maLoaiTien);
                        if (maLoaiTien == "VND")
                        {
                            cong
                                = "AW65+AW66";
                        }
                        sheetDefault.Cells[CellId_ct23[1], CellId_ct23[0]].Formula
                            = cong
                            ;
                    }
                    // Edit in the AW column at row 65 or 66, the two addends: the total formula is
                    // written again so AW_67 keeps summing them.
                    if ((iRow == 65 || iRow == 66) && CellId_ct23[0] + 1 == iCol)
                    {
                        maLoaiTien = sheetDefault.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cong
                                = "AW65+AW66";
                        }
                        sheetDefault.Cells[CellId_ct23[1], CellId_ct23[0]].Formula
                            = cong
                            ;
                    }
                }
                // Sits outside the idxSheet check, so it runs even when another sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Keeps the two "filed by" boxes from both being set. Ticking one clears the other.
        /// Unticking one leaves the other as it is, so both can end up clear, and Validate_0
        /// then reports that.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetDefault = winFpSpread.Sheets[0];

                    // Unlike CellChange_0, idxRow and idxCol are compared with the address indexes
                    // directly, without adding one.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an untouched
                        // box counts as unticked and clears nothing.
                        Boolean ct16_daily = Convert.ToBoolean(sheetDefault.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                        if (ct16_daily)
                            sheetDefault.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        Boolean ct16_donvi = Convert.ToBoolean(sheetDefault.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);

                        if (ct16_donvi)
                            sheetDefault.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Validate_0 runs first, so tab 0 holds its own colour before the levelWarning entries,
        /// keyed by tab index, are applied on top of it.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int sheetIndex;
                int level;
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {

                    sheetIndex = entry.Key;
                    level = entry.Value;
                    // Level 2 paints the tab pink. Level 1 turns only a white tab yellow, so pink
                    // is never softened. Any other level resets the tab to white, which also
                    // clears pink that Validate_0 set when the map holds an entry for tab 0.
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }

                // Only tabs 0 and 1 decide the result: false if either ends pink, true otherwise;
                // yellow still passes.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink ||
                    winFpSpread.TabStrip[1].BackColor == Color.Pink)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Checks the whole sheet again on each call. Each rule first clears or re-marks its own
        /// cells, so a fixed value loses its old mark. The local level rises to 2 on any failure
        /// and at the end sets only tab 0's colour.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView ActiveSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                int level = 0;

                // Texts are fetched up front: E_25 when both boxes are ticked, E_19 when neither
                // is, E_13 for a bad tax code, and E_32 or E_33 for an amount mismatch with a
                // non-VND or a VND code.
                string mesBatBuoc = HTKKFile.GetMessage(ActiveSheet, CellId_E19);
                String mesKyTuDau = HTKKFile.GetMessage(ActiveSheet, CellId_E25);
                String mesNumberStrType = HTKKFile.GetMessage(ActiveSheet, CellId_E32);
                String mesNumberStrType251 = HTKKFile.GetMessage(ActiveSheet, CellId_E33);
                String mesMSTType = HTKKFile.GetMessage(ActiveSheet, CellId_E13);


                //Bắt buộc nhập
                Boolean ct16_donvi = Convert.ToBoolean(ActiveSheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                // The box values are read before the agent test, but they are judged only when an
                // agent tax ID exists.
                Boolean ct16_daily = Convert.ToBoolean(ActiveSheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // Without an agent tax ID, both boxes are cleared of any mark whatever they hold.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ct16_donvi && ct16_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(ActiveSheet, this.CellId_ct16_daily[1], this.CellId_ct16_daily[0], mesKyTuDau, 0);
                        HTKKFile.SetNodeBackGroundPink(ActiveSheet, this.CellId_ct16_donvi[1], this.CellId_ct16_donvi[0], mesKyTuDau, 0);
                        level = 2;
                    }
                    else if (!ct16_donvi && !ct16_daily)
                    {
                        // Neither box ticked while an agent tax ID exists fails as a missing
                        // entry.
                        HTKKFile.SetNodeBackGroundPink(ActiveSheet, this.CellId_ct16_daily[1], this.CellId_ct16_daily[0], mesBatBuoc, 0);
                        HTKKFile.SetNodeBackGroundPink(ActiveSheet, this.CellId_ct16_donvi[1], this.CellId_ct16_donvi[0], mesBatBuoc, 0);
                        level = 2;
                    }
                    else
                    {
                        // Exactly one ticked box is the accepted state, so earlier pink marks are
                        // removed.
                        HTKKFile.RemoveValidate(ActiveSheet, this.CellId_ct16_daily[1], this.CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(ActiveSheet, this.CellId_ct16_donvi[1], this.CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    // No agent tax ID: the box rule does not apply, so old marks are removed.
                    HTKKFile.RemoveValidate(ActiveSheet, this.CellId_ct16_daily[1], this.CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(ActiveSheet, this.CellId_ct16_donvi[1], this.CellId_ct16_donvi[0], false);

                }

                // S_46 is cleared before checking, so an emptied or corrected code loses an old
                // mark; an empty code passes without calling CheckMaSoThue.
                int[] cellMST = GeneralFunctions.ArrayCellId("S_46");
                String tempMST = ActiveSheet.Cells[cellMST[1], cellMST[0]].Text;
                HTKKFile.RemoveValidate(ActiveSheet, cellMST[1], cellMST[0], false);
                if (!string.IsNullOrEmpty(tempMST))
                {
                    if (!ValidateBase.CheckMaSoThue(tempMST))
                    {
                        HTKKFile.SetNodeBackGroundPink(ActiveSheet, cellMST[1], cellMST[0], mesMSTType, 0);
                        level = 2;
                    }
                }


                String maLoaiTien = ActiveSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Only row 67 is checked; each entry n pairs the total AW_n with the reference
                // BI_n.
                Int32[] dsCell = { 67 };
                //Kiểm tra số tiền lệch
                for (int i = 0; i < dsCell.Length; i++)
                {
                    int[] cellID = GeneralFunctions.ArrayCellId("AW_" + dsCell[i]);
                    int[] cellIDChenhLech = GeneralFunctions.ArrayCellId("BI_" + dsCell[i]);
                    // BI_n is the reference value and AW_n the computed total, both turned into
                    // doubles through ConvertHelpers.
                    Double cell = ConvertHelpers.ConvertToDouble(ActiveSheet.Cells[cellIDChenhLech[1], cellIDChenhLech[0]].Value);
                    Double cellCong = ConvertHelpers.ConvertToDouble(ActiveSheet.Cells[cellID[1], cellID[0]].Value);

                    Double saiSo = 0;
                    // The total's background is reset on every pass, before the comparison can
                    // mark it pink again.
                    HTKKFile.RemoveValidateBackGround(ActiveSheet, cellID[1], cellID[0]);
                    // The tolerance is 0.1% of |BI|, capped at 5 for a non-VND code and at 100000
                    // for VND. Example: VND with BI = 50,000,000 gives 50,000, so AW from
                    // 49,950,000 to 50,050,000 passes. A non-VND BI of 20,000 gives 20, capped to
                    // 5. BI = 0 leaves no tolerance, so AW must be 0.
                    if (maLoaiTien != "VND")
                    {
                        saiSo = Math.Abs(cell) * 0.001 < 5 ? Math.Abs(cell) * 0.001 : 5;
                    }
                    else
                    {
                        saiSo = Math.Abs(cell) * 0.001 < 100000 ? Math.Abs(cell) * 0.001 : 100000;
                    }

                    // Magnitudes are compared, so sign is ignored: AW = -1000 with BI = 1000
                    // passes.
                    if (Math.Abs(cellCong) > Math.Abs(cell) + saiSo || Math.Abs(cellCong) < Math.Abs(cell) - saiSo)
                    {

                        // The message depends on the code: E_32 for a non-VND code, E_33 for VND.
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(ActiveSheet, cellID[1], cellID[0], mesNumberStrType, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(ActiveSheet, cellID[1], cellID[0], mesNumberStrType251, 0);

                        }
                        level = 2;
                    }
                }

                // The result is left only in tab 0's colour, overwriting whatever an earlier run
                // set there.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }
    }
}
