/*
 * Wires the behaviour of a three-sheet FarPoint Spread tax form: filling in defaults when the form
 * loads, copying derived values after an edit, keeping paired checkboxes consistent, and
 * validating before the form is accepted. Cells are named by addresses such as "AF_23" and turned
 * into index pairs by GeneralFunctions.ArrayCellId, or by column letters through
 * HTKKFile.ColumnLettersToIndex. The AutoBindData methods run at load time, CellChange and
 * ButtonClick react to user edits, and isValidDuLieuTK drives the three sheet validators. Each
 * validator marks faulty cells with HTKKFile.SetNodeBackGroundPink, clears old marks with
 * HTKKFile.RemoveValidate, and colours its sheet tab from a warning level (0 white, 1 yellow, 2
 * pink). isValidDuLieuTK then reads those tab colours to decide its result.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Every public method takes the spread control plus the declaration, shared-info and period
    /// objects. Sheet indexes 0, 1 and 2 are written directly into each method, so the sheet order
    /// of the form must not change.
    /// </summary>
    public class SpreadTaxFormBinder
    {
        #region Properties
        /// <summary>
        /// Each CellId property parses its address again on every access. Throughout the class
        /// element [1] of the result is used as the Cells row and element [0] as the column. O30,
        /// P30 and Q30 are the three checkboxes that AutoBindData_0 chooses between.
        /// </summary>
        string cellId_O30 = "O_30"; private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        string cellId_P30 = "P_30"; private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        string cellId_Q30 = "Q_30"; private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }

        /// <summary>
        /// The four cells that receive the account code pair written for the selected accounting
        /// subsection.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        private int[] CellId_Y31 { get { return GeneralFunctions.ArrayCellId("Y_31"); } }
        private int[] CellId_Z31 { get { return GeneralFunctions.ArrayCellId("Z_31"); } }
        private int[] CellId_AA31 { get { return GeneralFunctions.ArrayCellId("AA_31"); } }

        string cellId_AF23 = "AF_23"; private int[] CellId_AF23 { get { return GeneralFunctions.ArrayCellId(cellId_AF23); } }

        /// <summary>
        /// The two checkboxes ButtonClick_0 keeps complementary; ValidateFirstSheet requires at
        /// least one of them to be ticked.
        /// </summary>
        string cellId_ct08 = "Y_28"; private int[] CellId_ct08 { get { return GeneralFunctions.ArrayCellId(cellId_ct08); } }

        string cellId_ct09 = "AS_28"; private int[] CellId_ct09 { get { return GeneralFunctions.ArrayCellId(cellId_ct09); } }

        /// <summary>
        /// Mutually exclusive checkboxes for the legal-representative choice. Their handling
        /// depends on whether TTinChung.mstDLyThue is filled.
        /// </summary>
        string cellId_ct14_donvi = "AY_51"; private int[] CellId_ct14_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct14_donvi); } }
        string cellId_ct14_daily = "AG_51"; private int[] CellId_ct14_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct14_daily); } }

        /// <summary>
        /// The declaration date cell, validated as dd/MM/yyyy by ValidateFirstSheet.
        /// </summary>
        string cellId_ct10 = "AM_29"; private int[] CellId_ct10 { get { return GeneralFunctions.ArrayCellId(cellId_ct10); } }
        #endregion

        #region Properties PL1
        /// <summary>
        /// Column indexes for the detail table on sheet 1. One is subtracted from the letter index
        /// so that the value can be used directly as a Cells column; for example, "F" becomes the
        /// column that holds the tax code checked per row.
        /// </summary>
        private int idxPL1_ColMst { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxPL1_ColCt5 { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }
        private int idxPL1_ColCt6 { get { return HTKKFile.ColumnLettersToIndex("AK") - 1; } }
        private int idxPL1_ColCt8 { get { return HTKKFile.ColumnLettersToIndex("AW") - 1; } }
        private int idxPL1_ColCt9 { get { return HTKKFile.ColumnLettersToIndex("BB") - 1; } }
        #endregion

        #region Properties PL2
        /// <summary>
        /// Column indexes for the table on sheet 2. L holds the value that column K is both copied
        /// from (CellChange_2) and checked against (ValidateThirdSheet). CellChange_2 adds one back
        /// before comparing with the event column.
        /// </summary>
        private int idxPL2_ColCt1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxPL2_ColCt2 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int idxPL2_ColKyQt { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxPL2_ColCt5 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxPL2_ColCt7 { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxPL2_ColCt8 { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }
        private int idxPL2_ColCt8_congthuc { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        #endregion

        #region Declare Variables
        /// <summary>
        /// Cells in column E whose text HTKKFile.GetMessage reads as validation message strings.
        /// Editing those template cells therefore changes the messages shown.
        /// </summary>
        string cellId_E13 = "E_13"; private int[] CellId_E13{ get { return GeneralFunctions.ArrayCellId(cellId_E13); } }
        string cellId_E19 = "E_19"; private int[] CellId_E19{ get { return GeneralFunctions.ArrayCellId(cellId_E19); } }
        string cellId_E25 = "E_25"; private int[] CellId_E25{ get { return GeneralFunctions.ArrayCellId(cellId_E25); } }
        string cellId_E28 = "E_28"; private int[] CellId_E28{ get { return GeneralFunctions.ArrayCellId(cellId_E28); } }
        string cellId_E29 = "E_29"; private int[] CellId_E29{ get { return GeneralFunctions.ArrayCellId(cellId_E29); } }
        string cellId_E31 = "E_31"; private int[] CellId_E31{ get { return GeneralFunctions.ArrayCellId(cellId_E31); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        private int[] CellId_E40 { get { return GeneralFunctions.ArrayCellId("E_40"); } }
        private int[] CellId_E41 { get { return GeneralFunctions.ArrayCellId("E_41"); } }
        private int[] CellId_E42 { get { return GeneralFunctions.ArrayCellId("E_42"); } }
        private int[] CellId_E46 { get { return GeneralFunctions.ArrayCellId("E_46"); } }
        private int[] CellId_E47 { get { return GeneralFunctions.ArrayCellId("E_47"); } }
        #endregion

        #region AUTOBIND
        /// <summary>
        /// Runs on load for sheet 0. It fills the release number, pre-selects the debit account
        /// codes and the representative checkbox, and locks two computed cells for declaration type
        /// "B".
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Always works on sheet 0 and SheetInfos[0], whichever sheet is active.
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                //set lần xuất bản
                sheetView.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;

                // tài khoản để gạch nợ
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Only the checkbox for the matching case is set true and its two codes are
                    // written twice each. The boxes for other cases are left as they are, and a
                    // value other than "1", "2" or "3" writes nothing.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1": // 3751, 3752 (Thuế thu nhập doanh nghiệp đã nộp ở nước ngoài-tại trụ sở chính và chi nhánh)
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = true;

                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            sheetView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3751";
                            sheetView.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3752";
                            sheetView.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3752";

                            break;

                        case "3": // 3951, 3952 (Thuế thu nhập doanh nghiệp khác)
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = true;

                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            sheetView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3951";
                            sheetView.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3952";
                            sheetView.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3952";

                            break;
                        case "2": // 3801, 3802 (Luật Thuế TNDN - Nhà thầu nước ngoài)
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;

                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            sheetView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3801";
                            sheetView.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3802";
                            sheetView.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3802";

                            break;

                    }
                }

                //Người đại diện pháp luật
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax code, both representative cells go through ChangeValueCell
                    // with the same arguments. ValidateFirstSheet then skips the representative
                    // check and clears its marks.
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct14_donvi[1], CellId_ct14_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct14_daily[1], CellId_ct14_daily[0], true, "", false);
                }
                else
                {
                    // The agent box is pre-ticked only for a form not read from a data file, so a
                    // selection loaded from file is kept.
                    if (!sheetInfo.IsReadDataFile)
                        sheetView.Cells[CellId_ct14_daily[1], CellId_ct14_daily[0]].Value = true;
                }

                //khóa các cột chỉ tiêu được tính toán
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // AV_69 and AV_81 are also the rows that checkData inspects when deciding
                    // whether sheet 2 is required.
                    int[] CellId_Cell04 = GeneralFunctions.ArrayCellId("AV_69");
                    sheetView.Cells[CellId_Cell04[1], CellId_Cell04[0]].Locked = true;

                    int[] CellId_Cell05 = GeneralFunctions.ArrayCellId("AV_81");
                    sheetView.Cells[CellId_Cell05[1], CellId_Cell05[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                // As in the other public methods, the exception is logged under the method's name
                // and then rethrown, so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs on load for sheet 2. For declaration type "B" it locks every column of the sheet's
        /// first table; otherwise it changes nothing.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // The column list comes from getAllColumnsInTable, so the whole table becomes
                    // read-only, not just chosen columns.
                    GeneralFunctions.LockUnLockColsInTable(sheetView, sheetInfo.Tables[0], GeneralFunctions.getAllColumnsInTable(sheetInfo.Tables[0]), true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CELLCHANGE
        /// <summary>
        /// Handles an edit on sheet 0. When a row that other rows depend on changes, it copies
        /// column BG into column AV for each dependent row.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The sheet view comes from the active sheet, while sheetInfo is fixed to
                // SheetInfos[0]. The caller is expected to invoke this only while sheet 0 is
                // active.
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[idxSheet];

                int idxBG = HTKKFile.ColumnLettersToIndex("BG");
                int idxAV = HTKKFile.ColumnLettersToIndex("AV");

                // Các chỉ tiêu trùng lặp công thức
                int[] _row = new int[] { 59, 61, 62, 63, 64, 65, 67, 68, 69, 70, 71, 72, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84 };
                // _row and _dataRe are parallel arrays of 22 entries each: _dataRe[i] lists the
                // one-based rows to refresh when row _row[i] is edited. Adding a trigger row needs
                // an entry at the same position in both.
                int[][] _dataRe = new int[][] { new int[] {60,63,68,70,71,72,73,78,80,82,83,84,85}, new int[]{60},
                                                new int[]{63,68,70,71,72,73,78,80,82,83,84,85}, new int[]{68,70,71,72,73,78,80,82,83,84,85}, new int[] {71,72,83,84},
                                                new int[] {72,73,84,85}, new int[] {68,70,71,72,73}, new int[] {70,71,72,73}, new int[] {70,71,72,73},
                                                new int[] {71,72}, new int[]{72,73}, new int[] {73}, new int[] {78,80,82,83,84,85},
                                                new int[] {78,80,82,83,84,85}, new int[] {78,80,82,83,84,85}, new int[]{80,82,83,84,85}, new int[]{80,82,83,84,85},
                                                new int[]{82,83,84,85}, new int[]{82,83,84,85}, new int[]{83,84,85}, new int[]{84,85},
                                                new int[]{85}};
                int[][] _dat = _dataRe;
                // Example: an edit in row 61 matches index 1, so only row 60 is refreshed; an edit
                // in row 59 refreshes 13 rows from 60 to 85. A row not in _row, such as 60, copies
                // nothing, and the edited column iCol is not checked.
                for (int i = 0; i < _row.Length; i++)
                {
                    if (iRow == _row[i])
                    {
                        int[] rowArr = _dat[i];
                        for (int x = 0; x < rowArr.Length; x++)
                        {
                            int row = rowArr[x];
                            // Row numbers and ColumnLettersToIndex values are one-based here, so
                            // both are reduced by one for Cells. The copies run in the listed
                            // ascending row order.
                            sheetView.Cells[row - 1, idxAV - 1].Value = sheetView.Cells[row - 1, idxBG - 1].Value;
                        }
                        break;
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
        /// Handles an edit on sheet 2: when column H or J changes, the row's column L value is
        /// copied into column K.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[idxSheet];

                // iRow and iCol arrive one-based, so the zero-based PL2 indexes are raised by one
                // for the comparison and iRow is lowered by one for Cells.
                if (iCol == idxPL2_ColCt5 + 1 || iCol == idxPL2_ColCt7 + 1)
                {
                    sheetView.Cells[(int)iRow - 1, idxPL2_ColCt8].Value = sheetView.Cells[(int)iRow - 1, idxPL2_ColCt8_congthuc].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region BUTTONCLICK
        /// <summary>
        /// Handles checkbox clicks on sheet 0, keeping the ct08/ct09 pair complementary and the two
        /// representative boxes from both being ticked.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any other sheet are ignored.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];

                    // Loại tờ khai - Chậm nộp - Khai sau
                    bool b_ct08 = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool b_ct09 = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                    bool b_ct08_ct09 = b_ct08 ? true : b_ct09;

                    // After a click on ct08, ct09 is set to the opposite of the value read from
                    // ct08. For example, ct08 reading true gives ct09 false, so exactly one of the
                    // two ends up ticked.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!b_ct08)
                        {
                            sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                        }
                        else
                        {
                            sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        // The mirror case: a click on ct09 sets ct08 to the opposite of ct09's
                        // value.
                        if (!b_ct09)
                        {
                            sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                        }
                        else
                        {
                            sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                        }
                    }

                    // Checkbox Người đại diện pháp luật: 01-Đơn vị chủ quản hoặc công ty mẹ, 02-Đơn vị được ủy quyền
                    if (idxRow == CellId_ct14_daily[1] && idxCol == CellId_ct14_daily[0])
                    {
                        // Ticking the agent box clears the unit box; unticking it leaves the unit
                        // box unchanged. The return then ends the handler.
                        bool b_ct14_daily = Convert.ToBoolean(sheetView.Cells[CellId_ct14_daily[1], CellId_ct14_daily[0]].Value);
                        if (b_ct14_daily)
                            sheetView.Cells[CellId_ct14_donvi[1], CellId_ct14_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct14_donvi[1] && idxCol == CellId_ct14_donvi[0])
                    {
                        // Same rule in the other direction: ticking the unit box clears the agent
                        // box.
                        bool b_ct14_donvi = Convert.ToBoolean(sheetView.Cells[CellId_ct14_donvi[1], CellId_ct14_donvi[0]].Value);
                        if (b_ct14_donvi)
                            sheetView.Cells[CellId_ct14_daily[1], CellId_ct14_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region VALIDATE
        /// <summary>
        /// Validates all three sheets and returns false when any of their tabs ends up pink.
        /// levelWarning supplies each validator's starting level per sheet index; the validators
        /// only read it and never write back to it.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //Sheet 00
                if (ToKhaiInfo.SheetInfos[0] != null)
                    ValidateFirstSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                //Sheet 01
                ValidateSecondSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                //Sheet 02
                ValidateThirdSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // If sheet 0, sheet 1 or sheet 2 is pink after its own validation, the method fails
                // without recolouring from levelWarning.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink || winFpSpread.TabStrip[2].BackColor == Color.Pink)
                    return false;
                //Thay đổi màu sắc khi có lỗi hay ko có lỗi

                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    // The loop maps each entry to a tab colour. Level 2 turns the tab pink. Level
                    // 1 turns it yellow only when the tab is currently white, so an existing pink
                    // or yellow is kept. Any other value resets it to white.
                    int idxSheet = item.Key; int error = item.Value;
                    if (error == 2 && winFpSpread.TabStrip[idxSheet].BackColor != Color.Pink)
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.Pink;
                    else if (error == 1 && winFpSpread.TabStrip[idxSheet].BackColor == Color.White)
                        winFpSpread.TabStrip[idxSheet].BackColor = Color.Yellow;
                    else if (error != 1 && error != 2) winFpSpread.TabStrip[idxSheet].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0: the declaration type checkboxes, the date, the representative choice,
        /// agreement between AV and BG for the computed rows, and required cells AN59 to AN62. It
        /// then colours tab 0.
        /// </summary>
        public void ValidateFirstSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // xét theo sheetIndex
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // A sheet missing from levelWarning starts at level 0. A stored 2 forces the tab
                // pink even if every check passes.
                int level = 0; levelWarning.TryGetValue(0, out level);

                // The messages are read from template cells on the sheet itself, not from fixed
                // strings.
                string msgRequire = HTKKFile.GetMessage(sheetView, CellId_E19); // Bạn phải khai báo tiêu thức này > Hộp thông báo
                string msgErrorCheck = HTKKFile.GetMessage(sheetView, CellId_E25); // Kiểm tra lại > Hộp thông báo
                string msgMessage = HTKKFile.GetMessage(sheetView, CellId_E31);
                string msg32 = HTKKFile.GetMessage(sheetView, CellId_E32);
                string msg33 = HTKKFile.GetMessage(sheetView, CellId_E33);
                string msg13 = HTKKFile.GetMessage(sheetView, CellId_E13);

                bool b_ct08 = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool b_ct09 = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                // When AV69 or AV81 differs from its default and sheet 2 has no sheet info, the
                // user gets a modal dialog built with code "0707" and the sheet fails at level 2.
                if ((checkData(sheetView, sheetInfo, 69, 69) || checkData(sheetView, sheetInfo, 81, 81)) && ToKhaiInfo.SheetInfos[2] == null)
                {
                    var msg07 = new TAX.HTKK.Utilities.Control.frmMessage("0707", "3", "", "Thông báo");
                    msg07.ShowDialog();
                    level = 2;
                }

                bool b3 = Convert.ToBoolean(sheetView.Cells[CellId_ct14_donvi[1], CellId_ct14_donvi[0]].Value);
                bool b4 = Convert.ToBoolean(sheetView.Cells[CellId_ct14_daily[1], CellId_ct14_daily[0]].Value);

                // Loại tờ khai - Chậm nộp - Khai sau
                if (!b_ct08 && !b_ct09)
                {
                    // Both boxes are marked as required when neither is ticked. When at least one
                    // is ticked, both marks are removed.
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct08[1], CellId_ct08[0], msgRequire, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct09[1], CellId_ct09[0], msgRequire, 0);
                    level = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, CellId_ct08[1], CellId_ct08[0]);
                    HTKKFile.RemoveValidate(sheetView, CellId_ct09[1], CellId_ct09[0]);
                }

                // Ngày lập tờ khai
                HTKKFile.RemoveValidate(sheetView, CellId_ct10[1], CellId_ct10[0]); //[AM_29]
                // The old mark is removed before the date is checked, so a corrected date clears
                // its pink mark on the next validation.
                string ct10 = sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                // "../../...." is treated like empty input, so an untouched date mask counts as
                // missing.
                if (string.IsNullOrEmpty(ct10) || ct10.Equals("../../...."))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct10[1], CellId_ct10[0], msgRequire, 0);
                    level = 2;
                }
                else
                {
                    DateTime d10;
                    // Text that is present but does not parse with the exact pattern dd/MM/yyyy
                    // gets message "0071" instead of the required-field message.
                    if (!HTKKFormater.IsDateTime(ct10, "dd/MM/yyyy", out d10))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"), 0);
                        level = 2;
                    }
                }
                //Người đại  diện pháp luật
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // With an agent tax code present, exactly one representative box must be
                    // ticked. Both ticked gives msgErrorCheck, neither ticked gives msgRequire,
                    // and only one ticked clears both marks.
                    if (b3 && b4)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct14_daily[1], CellId_ct14_daily[0], msgErrorCheck, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct14_donvi[1], CellId_ct14_donvi[0], msgErrorCheck, 0);
                        level = 2;
                    }
                    else if (!b3 && !b4)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct14_daily[1], CellId_ct14_daily[0], msgRequire, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct14_donvi[1], CellId_ct14_donvi[0], msgRequire, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct14_daily[1], CellId_ct14_daily[0]);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct14_donvi[1], CellId_ct14_donvi[0]);
                    }
                }
                else
                {
                    // Without an agent tax code the representative choice is not validated, and
                    // any earlier marks are cleared.
                    HTKKFile.RemoveValidate(sheetView, CellId_ct14_daily[1], CellId_ct14_daily[0]);
                    HTKKFile.RemoveValidate(sheetView, CellId_ct14_donvi[1], CellId_ct14_donvi[0]);
                }

                //Check thông tin kê khai tờ khai
                int[] ct08_v80_AV = new int[] { 63, 68, 70, 71, 72, 73, 78, 80, 82, 83, 84, 85 };
                // For each listed row, AV must match BG within a tolerance of 0.1% of |BG|. The
                // cap is 100000 for rows 72 and 84 and 5 for all other rows.
                for (int i = 0; i < ct08_v80_AV.Length; i++)
                {
                    int[] AV = GeneralFunctions.ArrayCellId("AV_" + ct08_v80_AV[i]);
                    int[] BG = GeneralFunctions.ArrayCellId("BG_" + ct08_v80_AV[i]);
                    double dct_A = ConvertHelpers.ConvertToDouble(sheetView.Cells[BG[1], BG[0]].Value);
                    double dct_B = ConvertHelpers.ConvertToDouble(sheetView.Cells[AV[1], AV[0]].Value);
                    double ct_temp = 0;
                    HTKKFile.RemoveValidate(sheetView, AV[1], AV[0]);

                    if (ct08_v80_AV[i] == 72 || ct08_v80_AV[i] == 84)
                    {
                        // Example: with BG = 500,000,000 the 0.1% value is 500,000, so the cap of
                        // 100000 applies. With BG = 2,000 on row 72 the tolerance is 2.
                        ct_temp = Math.Abs(dct_A) * 0.001 < 100000 ? Math.Abs(dct_A) * 0.001 : 100000;
                    }
                    else
                    {
                        // Example: with BG = 2,000 the tolerance is 2, so |AV| from 1,998 to 2,002
                        // passes. With BG = 1,000,000 the cap of 5 applies.
                        ct_temp = Math.Abs(dct_A) * 0.001 < 5 ? Math.Abs(dct_A) * 0.001 : 5;
                    }

                    // Both sides are compared as absolute values, so AV = -2,000 against BG =
                    // 2,000 passes. Rows 72 and 84 use msg33 and all other rows use msg32.
                    if (Math.Abs(dct_B) > Math.Abs(dct_A) + ct_temp || Math.Abs(dct_B) < Math.Abs(dct_A) - ct_temp)
                    {
                        if (ct08_v80_AV[i] == 72 || ct08_v80_AV[i] == 84)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, AV[1], AV[0], msg33, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, AV[1], AV[0], msg32, 0);
                        }
                        level = 2;
                    }
                }

                // AN59 to AN62 must hold non-empty text; no format is checked.
                int[] ct_bat_buoc = new int[] { 59, 60, 61, 62 };
                for (int i = 0; i < ct_bat_buoc.Length; i++)
                {
                    int[] AN = GeneralFunctions.ArrayCellId("AN_" + ct_bat_buoc[i]);
                    HTKKFile.RemoveValidate(sheetView, AN[1], AN[0]);
                    string cellText = sheetView.Cells[AN[1], AN[0]].Text;
                    if (String.IsNullOrEmpty(cellText))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, AN[1], AN[0], msgRequire, 0);
                        level = 2;
                    }
                }
                // The tab colour reflects only the final level, which is the starting level from
                // levelWarning raised by any failed check.
                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 1. Each row with a tax code in column F must pass
        /// ValidateBase.CheckMaSoThue, and tab 1 is coloured by the result.
        /// </summary>
        public void ValidateSecondSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // xét theo sheetIndex
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // Without sheet info the method returns before colouring, so tab 1 keeps whatever
                // colour it had.
                if (sheetInfo == null)
                    return;

                int level = 0; levelWarning.TryGetValue(1, out level);

                string msg01 = HTKKFile.GetMessage(sheetView, CellId_E13);
                string msg02 = HTKKFile.GetMessage(sheetView, CellId_E40);
                string msg03 = HTKKFile.GetMessage(sheetView, CellId_E41);
                // Only the first table is checked. With no tables, the loop is skipped and the tab
                // is coloured from the starting level alone.
                HTKKCMCTableInfo table = sheetInfo != null && sheetInfo.Tables != null && sheetInfo.Tables.Count > 0 ? sheetInfo.Tables[0] : null;
                string msg = HTKKFile.GetMessage("0071");


                if (table != null)
                {
                    // The data start row is one-based in the table location, so it is reduced by
                    // one. Rows are visited once per entry in RowsValues, so the spread rows are
                    // assumed to line up with that list.
                    int dataFrom = table.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string mst = sheetView.Cells[dataFrom + i, idxPL1_ColMst].Text;
                        double ct5 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL1_ColCt5].Value);
                        double ct6 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL1_ColCt6].Value);
                        double ct8 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL1_ColCt8].Value);
                        double ct9 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL1_ColCt9].Value);

                        // Marks on the five PL1 columns are cleared for every row, although only
                        // the tax code column is marked again below.
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL1_ColMst);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL1_ColCt5);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL1_ColCt6);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL1_ColCt8);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL1_ColCt9);

                        // An empty tax code is accepted; only a non-empty one is checked.
                        if (!String.IsNullOrEmpty(mst))
                        {
                            if (!TAX.HTKK.Business.ValidateBase.CheckMaSoThue(mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL1_ColMst, msg01, 0);
                                level = 2;
                            }
                        }
                    }
                }

                if (level == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks each row of sheet 2's first table. It requires columns D, E and F, requires F to
        /// be a number of at least 2021, requires H not below J, and requires K to agree with L.
        /// Tab 2 is then coloured.
        /// </summary>
        public void ValidateThirdSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                // As on sheet 1, a missing sheet info returns before the tab is coloured.
                if (sheetInfo == null)
                    return;

                int level = 0; levelWarning.TryGetValue(2, out level);
                string msg01 = HTKKFile.GetMessage(sheetView, CellId_E46);
                string msg02 = HTKKFile.GetMessage(sheetView, CellId_E47);
                string msg03 = HTKKFile.GetMessage(sheetView, CellId_E32);
                string msgB01 = HTKKFile.GetMessage(sheetView, CellId_E19);
                string msg08 = HTKKFile.GetMessage(sheetView, CellId_E42);

                HTKKCMCTableInfo table = sheetInfo != null && sheetInfo.Tables != null && sheetInfo.Tables.Count > 0 ? sheetInfo.Tables[0] : null;

                if (table != null)
                {
                    // Same row mapping as sheet 1: the one-based template start row minus one,
                    // repeated once per entry in RowsValues.
                    int dataFrom = table.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < table.RowsValues.Count; i++)
                    {
                        string ct1 = sheetView.Cells[dataFrom + i, idxPL2_ColCt1].Text;
                        string ct2 = sheetView.Cells[dataFrom + i, idxPL2_ColCt2].Text;
                        string end = sheetView.Cells[dataFrom + i, idxPL2_ColKyQt].Text;
                        double ct5 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL2_ColCt5].Value);
                        double ct7 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL2_ColCt7].Value);
                        double ct8 = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL2_ColCt8].Value);
                        double ct8_ctinh = ConvertHelpers.ConvertToDouble(sheetView.Cells[dataFrom + i, idxPL2_ColCt8_congthuc].Value);
                        // Tolerance for the K against L check is 0.1% of |L| capped at 5. For
                        // example, L = 3,000 gives 3, and L = 10,000 gives 5.
                        double epsilon = Math.Abs(ct8_ctinh) * 0.001 < 5 ? Math.Abs(ct8_ctinh) * 0.001 : 5;

                        // The marks on the checked columns are cleared before the checks run, so
                        // fixed cells lose their pink on revalidation.
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL2_ColCt1);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL2_ColCt2);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL2_ColCt5);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL2_ColCt8);
                        HTKKFile.RemoveValidate(sheetView, dataFrom + i, idxPL2_ColKyQt);

                        if (String.IsNullOrEmpty(ct1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColCt1, msgB01, 0);
                            level = 2;
                        }
                        if (String.IsNullOrEmpty(ct2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColCt2, msgB01, 0);
                            level = 2;
                        }
                        // Column F is checked in order: empty text gives the required message,
                        // non-numeric text gives msg02, and a numeric value below 2021 gives
                        // msg01. For example, "2020" gets msg01 and "abc" gets msg02.
                        if (!String.IsNullOrEmpty(end))
                        {
                            if (!GeneralFunctions.IsNumeric(end))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColKyQt, msg02, 0);
                                level = 2;
                            }
                            else
                            {
                                // The conversion falls back to 0 when it fails, so such a value is
                                // reported as below 2021.
                                if (ConvertHelpers.ConvertToInt(end, 0) < 2021)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColKyQt, msg01, 0);
                                    level = 2;
                                }
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColKyQt, msgB01, 0);
                            level = 2;
                        }

                        // A row fails when the value in H is smaller than the value in J. Equal
                        // values pass.
                        if (ct5 < ct7)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColCt5, msg08, 0);
                            level = 2;
                        }

                        // As on sheet 0, absolute values are compared, so a sign difference alone
                        // does not fail the row.
                        if (Math.Abs(ct8) > Math.Abs(ct8_ctinh) + epsilon || Math.Abs(ct8) < Math.Abs(ct8_ctinh) - epsilon)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, dataFrom + i, idxPL2_ColCt8, msg03, 0);
                            level = 2;
                        }
                    }
                }

                // The tab colour reflects the starting level raised by any row that failed.
                if (level == 2) winFpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[2].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region OTHER

        /// <summary>
        /// Returns true as soon as a static cell in column AV, with a one-based template row from
        /// startRow to endRow inclusive, shows text different from its DefaultValue. It returns
        /// false when no such cell exists or when every matching cell still holds its default.
        /// </summary>
        private bool checkData(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow)
        {
            int idxColAN = HTKKFile.ColumnLettersToIndex("AV");
            foreach (HTKKCMCCellInfo cellInfo in sInfo.StaticCells)
            {
                // Template row and column indexes are one-based here, which is why both are
                // reduced by one when reading Cells.
                if (cellInfo.CellTemplate.ColIndex == idxColAN && cellInfo.CellTemplate.RowIndex >= startRow && cellInfo.CellTemplate.RowIndex <= endRow)
                {
                    if (sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Text.ToString() != cellInfo.DefaultValue)
                    {
                        return true;
                    }
                }
            }
            // Reached when StaticCells is empty, when no static cell falls in the range, or when
            // every matching cell still holds its default.
            return false;
        }
        #endregion
    }
}
