/*
 * Drives a two-sheet FarPoint spread form. AutoBindData_0 fills and locks cells on sheet 0 from
 * the period and shared info, and ButtonClick_0 keeps paired check cells in step as the user
 * clicks. isValidDuLieuTK runs Validate_0 on sheet 0 and Validate_1 on sheet 1, then folds in the
 * caller's warning levels. Cell positions come from "column_row" strings parsed by
 * GeneralFunctions.ArrayCellId; element 1 is used as the row and element 0 as the column. The
 * methods share no mutable fields and work only through cell values, cell marks and tab strip
 * colours, where Pink on tab 0 or 1 makes the form invalid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its only fields are constant cell addresses; every method receives the spread and the info
    /// objects as parameters.
    /// </summary>
    public class DkTain01Nckt224
    {
        #region "***********PROPERTIES**************"
        /// <summary>
        /// Each address string is parsed again by ArrayCellId on every property read. The result is
        /// indexed [1] for the row and [0] for the column, matching the Cells[row, column] order of
        /// SheetView; for example, CellId_O30[1] is the row of "O_30".
        /// </summary>
        string cellId_O30 = "O_30";
        int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_O30);
            }
        }

        string cellId_P30 = "P_30";
        int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_P30);
            }
        }

        string cellId_Q30 = "Q_30";
        int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_Q30);
            }
        }

        string cellId_W31 = "W_31";
        int[] CellId_W31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_W31);
            }
        }

        string cellId_O31 = "O_31";
        int[] CellId_O31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_O31);
            }
        }

        string cellId_AF23 = "AF_23";
        int[] CellId_AF23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_AF23);
            }
        }

        string cellId_R30 = "R_30";
        int[] CellId_R30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_R30);
            }
        }

        string cellId_W30 = "W_30";
        int[] CellId_W30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_W30);
            }
        }

        /// <summary>
        /// The ct08 and ct09 cells are read with Convert.ToBoolean and handled as a pair, of which
        /// Validate_0 requires exactly one to be true. The ct10 cell is the text cell tied to ct09.
        /// </summary>
        string cellId_ct08 = "Y_28";
        int[] CellId_ct08
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct08);
            }
        }
        string cellId_ct09 = "AS_28";
        int[] CellId_ct09
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09);
            }
        }

        /// <summary>
        /// The ct20_donvi and ct20_daily cells form another boolean pair. ButtonClick_0 clears one
        /// when the other is clicked while reading true, and Validate_0 counts how many are set.
        /// </summary>
        string cellId_ct20_donvi = "Q_49";
        int[] CellId_ct20_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct20_donvi);
            }
        }

        string cellId_ct20_daily = "Y_49";
        int[] CellId_ct20_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct20_daily);
            }
        }

        string cellId_ct10 = "AM_29";
        int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct10);
            }
        }

        /// <summary>
        /// The ct35 cell is read as a number by Validate_0 when ct09 is set; zero or an empty value
        /// counts as missing there.
        /// </summary>
        string cellId_ct35 = "AV_62";
        int[] CellId_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct35);
            }
        }

        string cellId_ct32 = "AV_59";
        int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct32);
            }
        }

        string cellId_PL1_ct9 = "K_19";
        int[] CellId_PL1_ct9
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_PL1_ct9);
            }
        }


        /// <summary>
        /// These indices address detail table columns on sheet 1 in Validate_1. Each is the value
        /// of ColumnLettersToIndex less one, used directly as the column argument of Cells.
        /// </summary>
        int idxPL1_ColD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }

        int idxPL1_ColL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }

        int idxPL1_ColU
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }

        int idxPL1_ColAB
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AB") - 1;
            }
        }

        int idxPL1_ColAL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AL") - 1;
            }
        }

        /// <summary>
        /// The E-column cells hold message texts that the validators read with HTKKFile.GetMessage
        /// from the sheet being checked. E_13, E_19, E_28 and E_30 are read on sheet 1, and E_19,
        /// E_22, E_25 and E_29 on sheet 0.
        /// </summary>
        int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_13");
            }
        }

        int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }

        int[] CellId_E22
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_22");
            }
        }


        int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }

        int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_28");
            }
        }

        int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_29");
            }
        }

        int[] CellId_E30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_30");
            }
        }
        #endregion

        #region "***********OVERRIDES**************"
        /// <summary>
        /// Prepares sheet 0 when the form is bound: it fills option cells from PeriodInfo, sets the
        /// lock state of ct10 from the current ct08/ct09 values, and sets up the ct20 pair
        /// depending on whether TTinChung carries an agent code. It reads ct08 and ct09 but never
        /// writes them, so it acts on whatever those cells hold at the time of the call.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];

                // set giá trị tiêu mục hạch toán
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // One of O30, P30 and Q30 gets "1" and the other two get "0": "1" selects O30,
                    // "3" selects P30 and "2" selects Q30. Any other value leaves all three cells
                    // as they were.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            // Chi thuong xuyen
                            sViewTK.Cells[this.CellId_O30[1], this.CellId_O30[0]].Text = "1";
                            sViewTK.Cells[this.CellId_P30[1], this.CellId_P30[0]].Text = "0";
                            sViewTK.Cells[this.CellId_Q30[1], this.CellId_Q30[0]].Text = "0";
                            break;
                        case "3":
                            sViewTK.Cells[this.CellId_O30[1], this.CellId_O30[0]].Text = "0";
                            sViewTK.Cells[this.CellId_P30[1], this.CellId_P30[0]].Text = "1";
                            sViewTK.Cells[this.CellId_Q30[1], this.CellId_Q30[0]].Text = "0";
                            break;
                        case "2": // Chi dau tu
                            sViewTK.Cells[this.CellId_O30[1], this.CellId_O30[0]].Text = "0";
                            sViewTK.Cells[this.CellId_P30[1], this.CellId_P30[0]].Text = "0";
                            sViewTK.Cells[this.CellId_Q30[1], this.CellId_Q30[0]].Text = "1";
                            break;
                        default:
                            break;
                    }
                }
                // Bind data from PeriodInfo

                if (PeriodInfo.KieuKy == "D")
                {
                    // AF23 receives LanXuatBan only when the period kind is "D"; for other kinds
                    // the cell keeps its value.
                    sViewTK.Cells[this.CellId_AF23[1], this.CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;
                }

                // isValue_ct35 is filled from the ct09 cell, not from ct35.
                bool isValue_ct35 = false;
                bool isValue_ct08 = Convert.ToBoolean(sViewTK.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                isValue_ct35 = Convert.ToBoolean(sViewTK.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                // With neither box set, ct10 is locked. With ct08 set, whatever ct09 holds, ct10
                // goes through ChangeValueCell with true and empty strings. With only ct09 set,
                // ct10 is unlocked so a date can be typed, which Validate_0 then requires.
                if (!isValue_ct08 && !isValue_ct35)
                {
                    sViewTK.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                }
                else if (isValue_ct08)
                {
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct10[1], CellId_ct10[0], true, "", "");
                }
                else
                {
                    sViewTK.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }

                // The agent tax code is needed; if it is null or empty, both agent-pair cells are
                // changed through ChangeValueCell.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // Nếu không tồn tại đại lý thuế này --> disable đại lý thuế
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // Vào trường hợp tạo mới tờ khai
                    if (!sheetInfoTK.IsReadDataFile)
                        sViewTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under the method name and then rethrown, so callers still
                // see the exception; every public method here ends with this pattern.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the active sheet index and the sheet 0 info; no cell is written for any tab.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int tabIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];

                if (tabIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts only to clicks on sheet 0. The ct08 and ct09 values are read once, before any
        /// write, so each branch acts on the value the clicked cell held at read time. Each branch
        /// writes the other box to the opposite of that value. ct10 ends up unlocked exactly when
        /// the write leaves ct08 false.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    bool isValue_ct08 = Convert.ToBoolean(sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool isValue_ct09 = Convert.ToBoolean(sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                    bool value_ct35 = isValue_ct08 || isValue_ct09;

                    // Clicking ct08: if it reads false, ct09 becomes true and ct10 is unlocked. If
                    // it reads true, ct09 becomes false, and ct10 is locked and emptied so no
                    // earlier date remains.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!isValue_ct08)
                        {
                            sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        // Clicking ct09 writes ct08 to the opposite of ct09's read value. ct10 is
                        // locked when ct08 is set true and unlocked when ct08 is set false, but
                        // its text is not cleared in this branch.
                        if (!isValue_ct09)
                        {
                            sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }

                    // For the ct20 pair, only a read value of true acts: clicking daily while it
                    // reads true clears donvi, and clicking donvi does the reverse. A false read
                    // leaves the other cell alone, and the returns end the handler once the pair
                    // is dealt with.
                    if ((idxRow == CellId_ct20_daily[1]) && (idxCol == CellId_ct20_daily[0]))
                    {
                        bool isValue_daily = Convert.ToBoolean(sView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (isValue_daily)
                            sView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool isValue_donvi = Convert.ToBoolean(sView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (isValue_donvi)
                            sView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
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

        /// <summary>
        /// Runs both sheet validators, which colour tab 0 and tab 1, and then applies levelWarning,
        /// keyed by tab index with levels 1 and 2. The result is false exactly when tab 0 or tab 1
        /// ends Pink, so the validators have to run before the loop for their colours to count.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // Level 2 makes a tab Pink. Level 1 turns only a White tab Yellow and leaves Pink
                // or Yellow as they are. Any other level sets White, even on a tab a validator has
                // just made Pink. Example: {0: 2} keeps tab 0 Pink and the method returns false;
                // {1: 0} whitens tab 1, so only tab 0 can still fail.
                foreach (var item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;

                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (value != 1 && value != 2)
                        winFpSpread.TabStrip[key].BackColor = Color.White;

                }


                // Tabs past index 1 can be coloured by levelWarning but do not affect the result.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0 and colours tab 0. Each failing rule marks its cells with a message and
        /// sets value to 2, while a passing rule removes the marks from the same cells. All rules
        /// run even after a failure, so every faulty cell is marked in one pass, and at the end
        /// value 2 gives Pink and 0 gives White.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];

                int value = 0;
                // Message texts are read from sheet 0 cells (E19 for required entries, plus E22,
                // E25 and E29), and the ct10 date message is fetched by the code "0071".
                string RequiredMessage = HTKKFile.GetMessage(sViewTK, this.CellId_E19);
                string HTKKMessage = HTKKFile.GetMessage(sViewTK, this.CellId_E22);
                string ct10Message = HTKKFile.GetMessage("0071");
                string ctMQDong = HTKKFile.GetMessage(sViewTK, this.CellId_E25);                
                string err_nodataTK = HTKKFile.GetMessage(sViewTK, this.CellId_E29);

                bool ct08 = Convert.ToBoolean(sViewTK.Cells[this.CellId_ct08[1], this.CellId_ct08[0]].Value);
                bool ct09 = Convert.ToBoolean(sViewTK.Cells[this.CellId_ct09[1], this.CellId_ct09[0]].Value);
                bool ct20_donvi = Convert.ToBoolean(sViewTK.Cells[this.CellId_ct20_donvi[1], this.CellId_ct20_donvi[0]].Value);
                bool ct20_daily = Convert.ToBoolean(sViewTK.Cells[this.CellId_ct20_daily[1], this.CellId_ct20_daily[0]].Value);


                // ct08 and ct09 must differ: both false gets the required message, both true gets
                // the E22 message, and exactly one true removes the marks.
                if (ct08 == false && ct09 == false)
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct08[1], CellId_ct08[0], RequiredMessage, 0);
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09[1], CellId_ct09[0], RequiredMessage, 0);
                    value = 2;
                }
                else if (ct08 == true && ct09 == true)
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct08[1], CellId_ct08[0], HTKKMessage, 0);
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09[1], CellId_ct09[0], HTKKMessage, 0);
                    value = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct08[1], CellId_ct08[0], false);
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct09[1], CellId_ct09[0], false);
                }

                // When ct09 is set, ct10 must hold a date in dd/MM/yyyy form and ct35 must be
                // nonzero. When ct09 is clear, the marks on both cells are removed because neither
                // is required.
                if (ct09)
                {
                    string ngayPhatHanh = sViewTK.Cells[this.CellId_ct10[1], this.CellId_ct10[0]].Text;

                    DateTime ngayNop;
                    // An empty ct10 gets the required message, while non-empty text that does not
                    // parse as dd/MM/yyyy gets the "0071" message instead.
                    if (string.IsNullOrEmpty(ngayPhatHanh))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct10[1], CellId_ct10[0], RequiredMessage, 0);
                        value = 2;
                    }
                    else if (!HTKKFormater.IsDateTime(ngayPhatHanh, "dd/MM/yyyy", out ngayNop))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct10[1], CellId_ct10[0], ct10Message, 0);
                        value = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct10[1], CellId_ct10[0], false);

                    double ct24 = Convert.ToDouble(sViewTK.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                    if (ct24 == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct35[1], CellId_ct35[0], RequiredMessage, 0);
                        value = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct35[1], CellId_ct35[0], false);


                }
                else
                {
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct10[1], CellId_ct10[0], false);
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct35[1], CellId_ct35[0], false);
                }

                // With an agent code present (isNullString false), exactly one of daily and donvi
                // must be set: both set gets the E25 message, and neither set gets the required
                // message.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ct20_daily && ct20_donvi)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], ctMQDong, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], ctMQDong, 0);
                        value = 2;
                    }
                    else if (!ct20_daily && !ct20_donvi)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], RequiredMessage, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], RequiredMessage, 0);
                        value = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }

                }
                else
                {
                    // Without an agent code, having both set is the only failure and is marked
                    // with the E29 message; one or none set passes.
                    if (ct20_daily && ct20_donvi)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], err_nodataTK, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], err_nodataTK, 0);
                        value = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }
                // This colour reflects only this method's rules; isValidDuLieuTK may change it
                // afterwards from levelWarning.
                if (value == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (value == 1)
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

        /// <summary>
        /// Checks the detail table on sheet 1 and colours tab 1 the same way Validate_0 colours tab
        /// 0. If SheetInfos[1] is null, the method returns before touching tab 1, which keeps
        /// whatever colour it had.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewBK = winFpSpread.Sheets[1];

                HTKKCMCSheetInfo sheetInfoBk = ToKhaiInfo.SheetInfos[1];

                if (sheetInfoBk == null)
                    return;

                int value = 0;
                string RequiredMessage = HTKKFile.GetMessage(sViewBK, this.CellId_E19);
                string errMessage = HTKKFile.GetMessage(sViewBK, this.CellId_E13);
                string ctMQDong = HTKKFile.GetMessage(sViewBK, this.CellId_E28);
                string ctHL = HTKKFile.GetMessage(sViewBK, this.CellId_E30);

                #region Validate Bang BK
                // Without a table, only the tab colour step runs, and since value stays 0, tab 1
                // becomes White.
                HTKKCMCTableInfo tableBK = sheetInfoBk != null && sheetInfoBk.Tables != null && sheetInfoBk.Tables.Count > 0 ? sheetInfoBk.Tables[0] : null;


                // Two static cells are found by their Path: cellLuyKe holds the value checked
                // after the loop, and cellHD is marked alongside it. Both are addressed by their
                // template RowIndex and ColIndex less one.
                HTKKCMCCellInfo cellLuyKe = sheetInfoBk.StaticCells.Find(cell => cell.Path == "PathU29");
                HTKKCMCCellInfo cellHD = sheetInfoBk.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");


                bool isChiTietHopDong = false;
                if (tableBK != null)
                {

                    //validate client template
                    int iStartRow = tableBK.Location.DataLocationTemplateRowStart - 1;

                    // The scan starts at the template's first data row less one and covers at most
                    // RowsValues.Count rows; for example, DataLocationTemplateRowStart 20 with 3
                    // rows gives r = 19, 20, 21. Columns D, L, U and AL fill slots 0, 1, 2 and 4
                    // of one array that is reused for each row.
                    string[] row = new string[tableBK.RowsInfo.Cells.Count];
                    for (int r = iStartRow; r < iStartRow + tableBK.RowsValues.Count; r++)
                    {
                        row[0] = sViewBK.Cells[r, this.idxPL1_ColD].Text;
                        row[1] = sViewBK.Cells[r, this.idxPL1_ColL].Text;
                        row[2] = sViewBK.Cells[r, this.idxPL1_ColU].Text;
                        row[4] = sViewBK.Cells[r, this.idxPL1_ColAL].Text;

                        // The four texts are joined to spot an empty row: a joined text that is
                        // empty or exactly "0,0000" ends the data. Example: D, L and U empty with
                        // AL "0,0000" gives "0,0000" and stops the scan, and marks on later rows
                        // stay as they were.
                        string val = row[0] + row[1] + row[2] + row[4];
                        if (string.IsNullOrEmpty(val) || val.Equals("0,0000"))
                        {
                            HTKKFile.RemoveValidate(sViewBK, r, this.idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sViewBK, r, this.idxPL1_ColL, false);

                            // A blank row is taken as the end of the data: its marks and the
                            // totals marks are removed and the row loop stops.
                            HTKKFile.RemoveValidateBackGround(sViewBK, cellLuyKe.CellTemplate.RowIndex - 1, cellLuyKe.CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidateBackGround(sViewBK, cellHD.CellTemplate.RowIndex - 1, cellHD.CellTemplate.ColIndex - 1);
                            break;
                        }

                        // HaveToValidateRow decides from RowsInfo whether the row needs checking.
                        // One such row is enough to set isChiTietHopDong and so enable the total
                        // check after the loop. Rows it rejects have their D and L marks and the
                        // totals marks removed, and are then skipped.
                        bool isValidRow = GeneralFunctions.HaveToValidateRow(tableBK.RowsInfo, row);
                        if (isValidRow)
                            isChiTietHopDong = true;

                        if (!isValidRow)
                        {
                            HTKKFile.RemoveValidate(sViewBK, r, this.idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sViewBK, r, this.idxPL1_ColL, false);

                            HTKKFile.RemoveValidateBackGround(sViewBK, cellLuyKe.CellTemplate.RowIndex - 1, cellLuyKe.CellTemplate.ColIndex - 1);
                            HTKKFile.RemoveValidateBackGround(sViewBK, cellHD.CellTemplate.RowIndex - 1, cellHD.CellTemplate.ColIndex - 1);
                            continue;
                        }

                        // A checked row needs column D present and passing CheckMaSoThue, and
                        // column L present. U and AL serve only for the empty-row test and for
                        // HaveToValidateRow.
                        if (string.IsNullOrEmpty(row[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewBK, r, this.idxPL1_ColD, RequiredMessage, 0);
                            value = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThue(row[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewBK, r, this.idxPL1_ColD, errMessage, 0);
                            value = 2;
                        }
                        else HTKKFile.RemoveValidate(sViewBK, r, this.idxPL1_ColD, false);

                        if (string.IsNullOrEmpty(row[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewBK, r, this.idxPL1_ColL, RequiredMessage, 0);
                            value = 2;
                        }
                        else HTKKFile.RemoveValidate(sViewBK, r, this.idxPL1_ColL, false);

                    }

                    // After the scan, the cellLuyKe value must equal exactly 100 when any row was
                    // checked; otherwise both totals cells are marked with the E28 and E30
                    // messages. Example: 99.5 with one checked row fails, and 99.5 with no checked
                    // row clears the marks. A null value converts to 0.
                    double tyLeHoangThanh = Convert.ToDouble(sViewBK.Cells[cellLuyKe.CellTemplate.RowIndex - 1, cellLuyKe.CellTemplate.ColIndex - 1].Value);
                    if (tyLeHoangThanh != 100 && isChiTietHopDong)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewBK, cellLuyKe.CellTemplate.RowIndex - 1, cellLuyKe.CellTemplate.ColIndex - 1, ctMQDong, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewBK, cellHD.CellTemplate.RowIndex - 1, cellHD.CellTemplate.ColIndex - 1, ctHL, 0);
                        value = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sViewBK, cellLuyKe.CellTemplate.RowIndex - 1, cellLuyKe.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidateBackGround(sViewBK, cellHD.CellTemplate.RowIndex - 1, cellHD.CellTemplate.ColIndex - 1);
                    }
                }
                #endregion
                // Same mapping as in Validate_0, applied to tab 1.
                if (value == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (value == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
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
