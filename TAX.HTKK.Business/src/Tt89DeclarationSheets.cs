/*
 * Drives two FarPoint sheets of one declaration form. Sheet 0 holds fixed cells addressed by
 * letter_row ids, and sheet 1 holds a repeating table. AutoBindData_0 and AutoBindData_1 fill
 * defaults and lock cells from the period and shared info when the form is bound. CellChange_0,
 * CellChange_1 and ButtonClick_0 react to edits and clicks by copying values between columns and
 * keeping paired checkboxes exclusive. isValidDuLieuTK runs Validate_0 and Validate_1, which clear
 * and re-mark cells pink with messages and color each sheet tab pink, yellow or white. Those tab
 * colors are the shared state the overall result is read from, so the validators must run before
 * the color test.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no state beyond fixed cell addresses, and every method reads and writes the FpSpread
    /// passed in. Any instance therefore works the same on any form with this layout.
    /// </summary>
    public class Tt89DeclarationSheets
    {
        #region "Field"
        /// <summary>
        /// Cell ids use the letter_row form, and the matching properties convert them through
        /// ArrayCellId each time they are read. Every caller uses element 1 of the result as the
        /// row and element 0 as the column of sView.Cells.
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        private int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_O30);
            }
        }
        private int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_P30);
            }
        }
        private int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_Q30);
            }
        }
        /// <summary>
        /// X30 and Y30 both receive the same code string whenever AutoBindData_0 checks one of the
        /// O30, P30 or Q30 boxes.
        /// </summary>
        private int[] CellId_X30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_30");
            }
        }
        private int[] CellId_Y30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Y_30");
            }
        }
        /// <summary>
        /// ct05 is filled with PeriodInfo.LanXuatBan when sheet 0 is bound.
        /// </summary>
        private string cellId_ct05 = "AE_13";
        private int[] CellId_ct05
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct05);
            }
        }
        /// <summary>
        /// ct08 and ct09 form a pair: ButtonClick_0 keeps exactly one of them checked, and
        /// Validate_0 fails when neither is.
        /// </summary>
        private string cellId_ct08 = "Z_26";
        private int[] CellId_ct08
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct08);
            }
        }
        /// <summary>
        /// ct10 holds a date text that Validate_0 requires in dd/MM/yyyy form.
        /// </summary>
        private string cellId_ct10 = "AG_28";
        private int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct10);
            }
        }

        private string cellId_ct09 = "AS_26";
        private int[] CellId_ct09
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09);
            }
        }

        /// <summary>
        /// ct15_donvi and ct15_daily form a second pair of boxes. When mstDLyThue is set,
        /// Validate_0 requires exactly one of them to be checked.
        /// </summary>
        private string cellId_ct15_donvi = "AW_57";
        private int[] CellId_ct15_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct15_donvi);
            }
        }

        private string cellId_ct15_daily = "AH_57";
        private int[] CellId_ct15_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct15_daily);
            }
        }


        /// <summary>
        /// Zero-based column indexes for the sheet 1 table. The -1 turns the ColumnLettersToIndex
        /// value into the zero-based index sView.Cells uses, as elsewhere in this class.
        /// </summary>
        private int idxPL1_ColCt1
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }

        private int idxPL1_ColCt2
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("E") - 1;
            }
        }

        private int idxPL1_ColKyQt
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("F") - 1;
            }
        }

        private int idxPL1_ColCt5
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("H") - 1;
            }
        }

        private int idxPL1_ColCt7
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("J") - 1;
            }
        }

        private int idxPL1_ColCt8
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("K") - 1;
            }
        }

        /// <summary>
        /// Column L holds the value that column K (Ct8) is compared against in Validate_1.
        /// CellChange_1 also copies from L into K.
        /// </summary>
        private int idxPL1_ColCt8_congthuc
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }

        /// <summary>
        /// These E cells are passed to HTKKFile.GetMessage to obtain the message texts that the
        /// validators attach to pink cells.
        /// </summary>
        private string cellId_E13 = "E_13";
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_E13);
            }
        }
        private string cellId_E19 = "E_19";
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_E19);
            }
        }
        private string cellId_E25 = "E_25";
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_E25);
            }
        }

        private int[] CellId_E32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_32");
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

        private int[] CellId_E38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_38");
            }
        }
        private int[] CellId_E39
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_39");
            }
        }
        #endregion

        /// <summary>
        /// Bind data to control
        /// </summary>
        /// <param name="winFpSpread">Giao diện chính</param>
        /// <param name="ToKhaiInfo">Tờ khai HTKKCMC</param>
        /// <param name="TTinChung">Thông tin chung</param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only sheet 0 and SheetInfos[0] are used. sInfo is read only when mstDLyThue has
                // a value.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                sView.Cells[CellId_ct05[1], CellId_ct05[0]].Text = PeriodInfo.LanXuatBan;

                // Only the values 1, 2 and 3 have an effect, and value 2 maps to Q30 while 3 maps
                // to P30. The other two boxes are not cleared, and a null or unknown value leaves
                // all five cells untouched.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sView.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sView.Cells[CellId_X30[1], CellId_X30[0]].Text = "3754";
                            sView.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3754";
                            break;
                        case "2":
                            sView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sView.Cells[CellId_X30[1], CellId_X30[0]].Text = "3803";
                            sView.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3803";
                            break;
                        case "3":
                            sView.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sView.Cells[CellId_X30[1], CellId_X30[0]].Text = "3953";
                            sView.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3953";
                            break;
                        default:
                            break;
                    }
                }
                // With no agent tax ID, both "managed by" checkboxes are reset,
                // so neither is left checked. The validation skips them when there is no agent tax
                // ID.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], true, "", false);
                }
                else
                {
                    // The default tick is applied only when the sheet was not read from a data
                    // file, so a loaded declaration keeps its stored choice between the two boxes.
                    if (!sInfo.IsReadDataFile)
                        sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value = true;
                }

                // For LoaiToKhai B, AV_93 is locked. This is the same cell that Validate_0
                // compares with its template default through checkData.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    int[] cell_AV_93 = GeneralFunctions.ArrayCellId("AV_93");
                    sView.Cells[cell_AV_93[1], cell_AV_93[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                // Every handler logs under its own method name and then rethrows, so the caller
                // still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The sheet 1 binder's only effect is to lock every column of the first table when
        /// LoaiToKhai is B. In that case SheetInfos[1] and its Tables[0] must exist.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                //Lock dữ liệu sổ TSCĐ nếu là tờ khai bổ sung
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], GeneralFunctions.getAllColumnsInTable(sInfo.Tables[0]), true, false, false);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// CellChange
        /// </summary>
        /// <param name="winFpSpread">Giao diện chính</param>
        /// <param name="ToKhaiInfo">Tờ khai HTKKCMC</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="iRow">Cảnh báo row change</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Acts only while sheet 0 is active; calls for other sheets do nothing.
                if (activeSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    // Both column indexes are reduced by one when used, because the cells API is
                    // zero-based.
                    int colIndex_DN = HTKKFile.ColumnLettersToIndex("BG"); // Số tiền
                    int colIndex_CL = HTKKFile.ColumnLettersToIndex("AV"); // Kết quả kinh doanh (Chỉ tiêu)

                    // Each arrRowNN lists the 1-based rows whose AV value is refreshed from BG,
                    // and arrRow pairs these lists by position with arrRowChange. For example, an
                    // edit in row 69 (index 0) refreshes arrRow30: rows 70, 73, 79 and so on. An
                    // edit in row 72 (index 3) refreshes arrRow33. Both arrays must keep the same
                    // length (27) and order.
                    int[] arrRow30 = new int[13] { 70, 73, 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow31 = new int[1] { 70 };
                    int[] arrRow32 = new int[12] { 73, 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow33 = new int[11] { 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow34 = new int[11] { 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow35 = new int[11] { 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow36 = new int[11] { 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow37 = new int[11] { 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow38 = new int[11] { 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow39 = new int[10] { 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow40 = new int[10] { 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow41 = new int[9] { 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow42 = new int[8] { 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow43 = new int[8] { 84, 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow44 = new int[7] { 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow45 = new int[7] { 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow46 = new int[7] { 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow47 = new int[7] { 88, 91, 92, 94, 95, 96, 97 };
                    int[] arrRow48 = new int[5] { 91, 94, 95, 96, 97 };
                    int[] arrRow49 = new int[1] { 92 };
                    int[] arrRow50 = new int[4] { 94, 95, 96, 97 };
                    int[] arrRow51 = new int[4] { 94, 95, 96, 97 };
                    int[] arrRow52 = new int[3] { 95, 96, 97 };
                    int[] arrRow53 = new int[2] { 96, 97 };
                    int[] arrRow54 = new int[1] { 97 };
                    int[] arrRow55 = new int[3] { 95, 96, 97 };
                    int[] arrRow56 = new int[2] { 96, 97 };
                    int[][] arrRow = new int[27][] { arrRow30, arrRow31, arrRow32, arrRow33, arrRow34, arrRow35, arrRow36, arrRow37, arrRow38, arrRow39, arrRow40, arrRow41, arrRow42, arrRow43, arrRow44, arrRow45, arrRow46, arrRow47, arrRow48, arrRow49, arrRow50, arrRow51, arrRow52, arrRow53, arrRow54, arrRow55, arrRow56 };

                    // Rows not in this list, such as 70 or 88, trigger no copy.
                    int[] arrRowChange = new int[] { 69, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 89, 90, 91, 93, 94, 95, 96, 98, 99 };

                    for (int i = 0; i < arrRowChange.Length; i++)
                    {
                        if (iRow == arrRowChange[i])
                        {
                            int[] arrRowTarget = arrRow[i];
                            for (int j = 0; j < arrRowTarget.Length; j++)
                            {
                                int row = arrRowTarget[j];
                                // Copies the raw Value from BG to AV in the target row. iCol is
                                // not consulted, so an edit in any column of a listed row triggers
                                // the refresh.
                                sView.Cells[row - 1, colIndex_CL - 1].Value = sView.Cells[row - 1, colIndex_DN - 1].Value;
                            }
                            // The row numbers in arrRowChange are distinct, so at most one target
                            // list is applied per call.
                            break;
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

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                // Unlike the other handlers, this one works on whichever sheet is active and uses
                // the matching SheetInfos entry.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[activeSheetIndex];
                SheetView sView = winFpSpread.Sheets[activeSheetIndex];

                int colExcelIndy_L = HTKKFile.ColumnLettersToIndex("L");
                int colExcelIndy_K = HTKKFile.ColumnLettersToIndex("K");
                // An edit in column H or J copies column L into column K of the same row. iRow is
                // 1-based, hence the -1, while iCol is compared in the same numbering that
                // ColumnLettersToIndex returns. This copy is what lets K pass the K-versus-L
                // tolerance check in Validate_1.
                string[] arrColChange = { "H", "J" };
                for (int i = 0; i < arrColChange.Length; i++)
                {
                    if (iCol == HTKKFile.ColumnLettersToIndex(arrColChange[i]))
                    {
                        sView.Cells[Convert.ToInt32(iRow) - 1, colExcelIndy_K - 1].Value = sView.Cells[Convert.ToInt32(iRow) - 1, colExcelIndy_L - 1].Value;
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
        /// ButtonClick
        /// </summary>
        /// <param name="winFpSpread">Giao diện chính</param>
        /// <param name="ToKhaiInfo">Tờ khai HTKKCMC</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="idxRow">row click</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    // Both values are read once before any write, and the branches below derive
                    // the partner's new value from them.
                    bool ct08_val = Convert.ToBoolean(sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool ct09_val = Convert.ToBoolean(sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                    bool ct08_or_ct09 = ct08_val ? true : ct09_val;

                    // Clicking ct08 sets ct09 to the opposite of ct08's value, and clicking ct09
                    // does the reverse. After either click, exactly one of the two is true.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (ct08_val == false)
                        {
                            sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        if (ct09_val == false)
                        {
                            sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                        }
                    }

                    // The ct15 pair is only partly exclusive. A checked box clears the other, but
                    // an unchecked one leaves the other alone, so both can end up unchecked;
                    // Validate_0 flags that when mstDLyThue is set.
                    if (idxRow == CellId_ct15_daily[1] && idxCol == CellId_ct15_daily[0])
                    {
                        bool chk_daily = Convert.ToBoolean(sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value);
                        if(chk_daily)
                            sView.Cells[CellId_ct15_donvi[1], CellId_ct15_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct15_donvi[1] && idxCol == CellId_ct15_donvi[0])
                    {
                        bool chk_donvi = Convert.ToBoolean(sView.Cells[CellId_ct15_donvi[1], CellId_ct15_donvi[0]].Value);
                        if (chk_donvi)
                            sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value = false;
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
        #region Kiểm tra dữ liệu trước khi chuyển sang bước tiếp theo

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_1 is called even when sheet 0 info is absent, and it returns on its own
                // when SheetInfos[1] is null. Each validator sets its tab color, which the next
                // test reads.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Returns false when either validator marked its tab pink. The levelWarning loop
                // runs only after this test, so colors it sets do not change the value returned.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;
                // levelWarning maps a tab index to a level: 2 means error, 1 means warning. Level
                // 1 turns a tab yellow only when it is currently white. Any other level sets
                // the tab white.
                foreach (KeyValuePair<int, int> warning in levelWarning)
                {
                    int key = warning.Key;
                    int value = warning.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (value != 1 && value != 2)
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // hasWarning uses the tab color code: 0 is white, 1 yellow, 2 pink. Each failing
                // check sets it to 2 and nothing lowers it, so any failure makes tab 0 pink.
                int hasWarning = 0;

                // Messages are fetched once and reused; msg42 is the text attached to every
                // required-but-empty check below.
                string msg42 = HTKKFile.GetMessage(sView, CellId_E19);
                string msg43 = HTKKFile.GetMessage(sView, CellId_E25);
                string msg44 = HTKKFile.GetMessage(sView, CellId_E32);
                string msg35 = HTKKFile.GetMessage(sView, CellId_E33);
                string msg33 = HTKKFile.GetMessage(sView, CellId_E13);

                // checkData compares only AV_93 here. If it differs from its template default
                // while SheetInfos[1] is null, a modal message with code 0707 is shown and the
                // sheet counts as failing.
                if (checkData(sView, sInfo, 93, 93) && ToKhaiInfo.SheetInfos[1] == null)
                {
                    frmMessage frmMessage5 = new frmMessage("0707", "3", "", "Thông báo");
                    frmMessage5.ShowDialog();
                    hasWarning = 2;
                }

                bool chk_QuanLyDonVi = Convert.ToBoolean(sView.Cells[CellId_ct15_donvi[1], CellId_ct15_donvi[0]].Value);//Kiem tra ô Cơ quan quan lý trực tiếp là đơn vị 
                bool chk_QuanLyThue = Convert.ToBoolean(sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value);//Kiem tra ô Cơ quan quan lý trực tiếp là do đại lý thuế
                bool chk_NamNopThue = Convert.ToBoolean(sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);//namnopthue
                bool chk_NamNopThueNienDo = Convert.ToBoolean(sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                // At least one of ct08 and ct09 must be checked. If neither is, both are marked
                // with msg42; otherwise both markers are cleared.
                if (!chk_NamNopThue && !chk_NamNopThueNienDo)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct08[1], CellId_ct08[0], msg42, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct09[1], CellId_ct09[0], msg42, 0);
                    hasWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct08[1], CellId_ct08[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct09[1], CellId_ct09[0], false);
                }
                // The date marker is cleared first so that a corrected date loses its old pink.
                // Empty text or the unfilled mask text fails with msg42. Text that does not parse
                // as dd/MM/yyyy, such as a day of 32, fails with message 0071.
                HTKKFile.RemoveValidate(sView, CellId_ct10[1], CellId_ct10[0], false);
                string date5 = sView.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                DateTime dtime;
                if (string.IsNullOrEmpty(date5) || date5.Equals("../../...."))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct10[1], CellId_ct10[0], msg42, 0);
                    hasWarning = 2;
                }
                else if (!HTKKFormater.IsDateTime(date5, "dd/MM/yyyy", out dtime))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"), 0);
                    hasWarning = 2;
                }
                // The ct15 rule applies only when mstDLyThue is not empty: both boxes checked gets
                // msg43, neither checked gets msg42. When mstDLyThue is empty, the markers are
                // cleared whatever the boxes hold.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (chk_QuanLyDonVi && chk_QuanLyThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], msg43, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], msg43, 0);
                        hasWarning = 2;
                    }
                    else if (!chk_QuanLyDonVi && !chk_QuanLyThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], msg42, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], msg42, 0);
                        hasWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], false);
                        HTKKFile.RemoveValidate(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], false);
                }

                // V_49 is optional. An empty value passes; a non-empty one must pass
                // ValidateBase.CheckMaSoThue or it is marked with msg33.
                int[] CellId_V49 = GeneralFunctions.ArrayCellId("V_49");
                String MST_NGUOI_DAI_DIEN = sView.Cells[CellId_V49[1], CellId_V49[0]].Text;
                HTKKFile.RemoveValidate(sView, CellId_V49[1], CellId_V49[0], false);
                if (!string.IsNullOrEmpty(MST_NGUOI_DAI_DIEN))
                {
                    if (!ValidateBase.CheckMaSoThue(MST_NGUOI_DAI_DIEN))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_V49[1], CellId_V49[0], msg33, 0);
                        hasWarning = 2;
                    }
                }

                // These rows equal arrRow32 in CellChange_0, which copies BG into AV for them.
                // Each AV must match BG within epsilon = min(0.1% of |BG|, 5), or min(0.1% of
                // |BG|, 100000) on row 96. Example: BG = 2,000,000 gives 2000, so epsilon is 5 and
                // |AV| must lie between 1,999,995 and 2,000,005; on row 96 epsilon stays 2000.
                // Only absolute values are compared, so AV = -2,000,000 passes.
                int[] arrRowInCheck1 = new int[] { 73, 79, 81, 82, 84, 88, 91, 92, 94, 95, 96, 97 };
                for (int i = 0; i < arrRowInCheck1.Length; i++)
                {
                    int[] cell_AV = GeneralFunctions.ArrayCellId("AV_" + arrRowInCheck1[i]);
                    int[] cell_BG = GeneralFunctions.ArrayCellId("BG_" + arrRowInCheck1[i]);

                    double bg = ConvertHelpers.ConvertToDouble(sView.Cells[cell_BG[1], cell_BG[0]].Value);
                    double av = ConvertHelpers.ConvertToDouble(sView.Cells[cell_AV[1], cell_AV[0]].Value);
                    double epsilon = 0;

                    // The old marker is removed before testing, so a cell that now matches loses
                    // its pink.
                    HTKKFile.RemoveValidateBackGround(sView, cell_AV[1], cell_AV[0]);
                    if (arrRowInCheck1[i] == 96)
                    {
                        epsilon = Math.Abs(bg) * 0.001 < 100000 ? Math.Abs(bg) * 0.001 : 100000;
                    }
                    else
                    {
                        epsilon = Math.Abs(bg) * 0.001 < 5 ? Math.Abs(bg) * 0.001 : 5;
                    }
                    if (Math.Abs(av) > Math.Abs(bg) + epsilon || Math.Abs(av) < Math.Abs(bg) - epsilon)
                    {
                        // A mismatch on row 96 is reported with msg35; the other rows use msg44.
                        if (arrRowInCheck1[i] == 96)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell_AV[1], cell_AV[0], msg35, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cell_AV[1], cell_AV[0], msg44, 0);
                        }
                        hasWarning = 2;
                    }
                }


                // AN in rows 69 to 72 must not be empty. The displayed text is tested, not the
                // value.
                int[] arrRowInCheck2 = new int[] { 69, 70, 71, 72 };
                for (int i = 0; i < arrRowInCheck2.Length; i++)
                {
                    int[] cell_AN = GeneralFunctions.ArrayCellId("AN_" + arrRowInCheck2[i]);
                    HTKKFile.RemoveValidate(sView, cell_AN[1], cell_AN[0], false);
                    string AN_value = sView.Cells[cell_AN[1], cell_AN[0]].Text;
                    if (string.IsNullOrEmpty(AN_value))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cell_AN[1], cell_AN[0], msg42, 0);
                        hasWarning = 2;
                    }
                }


                // This color is what isValidDuLieuTK reads to decide the result for sheet 0.
                if (hasWarning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (hasWarning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                // Without SheetInfos[1], the method returns before touching tab 1's color.
                if (sInfo == null)
                    return;


                int hasWarning = 0;
                //kiểm tra xem sheet tiếp theo (bảng phụ lục 1) có chỉnh sửa thông tin nào đó hay không
                levelWarning.TryGetValue(1, out hasWarning);

                string msg42 = HTKKFile.GetMessage(sView, CellId_E19);
                string msg44 = HTKKFile.GetMessage(sView, CellId_E34);
                string msg49 = HTKKFile.GetMessage(sView, CellId_E38);
                string msg50 = HTKKFile.GetMessage(sView, CellId_E39);
                string msg45 = HTKKFile.GetMessage(sView, CellId_E32);

                // With no table, no rows are checked and tab 1 is colored from the seeded level
                // alone.
                HTKKCMCTableInfo tbl = sInfo != null && sInfo.Tables != null && sInfo.Tables.Count > 0 ? sInfo.Tables[0] : null;

                //kiem tra các Ct trong bang phụ lục 1
                if (tbl != null)
                {
                    // dataRowStart is the zero-based sheet row of the first data row, and
                    // RowsValues entry i is read at dataRowStart + i. The sheet rows must
                    // therefore match RowsValues in count and order.
                    int dataRowStart = tbl.Location.DataLocationTemplateRowStart - 1;
                    for (int i = 0; i < tbl.RowsValues.Count; i++)
                    {
                        string CellCt1 = sView.Cells[dataRowStart + i, idxPL1_ColCt1].Text;
                        string CellCt2 = sView.Cells[dataRowStart + i, idxPL1_ColCt2].Text;
                        string CellKyQt = sView.Cells[dataRowStart + i, idxPL1_ColKyQt].Text;
                        double CellCt5 = ConvertHelpers.ConvertToDouble(sView.Cells[dataRowStart + i, idxPL1_ColCt5].Value);
                        double CellCt7 = ConvertHelpers.ConvertToDouble(sView.Cells[dataRowStart + i, idxPL1_ColCt7].Value);
                        double CellCt8 = ConvertHelpers.ConvertToDouble(sView.Cells[dataRowStart + i, idxPL1_ColCt8].Value);
                        double CellCt8CheckVal = ConvertHelpers.ConvertToDouble(sView.Cells[dataRowStart + i, idxPL1_ColCt8_congthuc].Value);

                        // Tolerance for the K-versus-L check is min(0.1% of |L|, 5). Example: L =
                        // 3000 gives 3, so |K| from 2997 to 3003 passes. L = 10,000 gives 10,
                        // which is capped to 5.
                        double epsilon = Math.Abs(CellCt8CheckVal) * 0.001 < 5 ? Math.Abs(CellCt8CheckVal) * 0.001 : 5;    //số 5: sai số cho phép

                        // Markers are cleared before the checks so that each run reflects only the
                        // current values.
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, idxPL1_ColCt1, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, idxPL1_ColCt2, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, idxPL1_ColCt5, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, idxPL1_ColCt8, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, idxPL1_ColKyQt, false);

                        //Kiểm tra Ct 1 trong bảng phụ lục 1
                        if (string.IsNullOrEmpty(CellCt1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColCt1, msg42, 0);
                            hasWarning = 2;
                        }
                        //End

                        //Kiểm tra Ct2 trong bảng phụ lục 1
                        if (string.IsNullOrEmpty(CellCt2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColCt2, msg42, 0);
                            hasWarning = 2;
                        }
                        //End

                        //Kiểm tra Ct_Kỳ quyết toán trong bảng phụ lục 1
                        if (!string.IsNullOrEmpty(CellKyQt))
                        {
                            if (!GeneralFunctions.IsNumeric(CellKyQt))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColKyQt, msg50, 0);
                                hasWarning = 2;
                            }
                            else if (ConvertHelpers.ConvertToInt(CellKyQt, 0) < 2021)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColKyQt, msg49, 0);
                                hasWarning = 2;
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColKyQt, msg42, 0);
                            hasWarning = 2;
                        }
                        //End

                        //Kiểm tra Ct5, Ct7 trong bảng phụ lục 1
                        if (CellCt5 < CellCt7)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColCt5, msg44, 0);
                            hasWarning = 2;
                        }
                        //End

                        //kiểm tra Ct_Thuế đã khấu hao cho N.giá trong bảng phụ lục 1
                        if (Math.Abs(CellCt8) > Math.Abs(CellCt8CheckVal) + epsilon || Math.Abs(CellCt8) < Math.Abs(CellCt8CheckVal) - epsilon)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, idxPL1_ColCt8, msg45, 0);
                            hasWarning = 2;
                        }
                        //end
                    }
                }

                // Same color mapping as Validate_0, applied to tab 1.
                if (hasWarning == 2) winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (hasWarning == 1) winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiem tra tờ khai, nếu có thay đổi dữ liệu
        /// </summary>
        private bool checkData(SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow)
        {
            // Scans the template's static cells in column AV whose template row lies in
            // startRow..endRow inclusive; template coordinates are 1-based, hence the -1 when
            // reading the sheet. Returns true at the first cell whose displayed text differs from
            // its DefaultValue. Returns false when none differs or StaticCells is empty.
            int colIndex_CL = HTKKFile.ColumnLettersToIndex("AV");
            foreach (HTKKCMCCellInfo ci in sInfo.StaticCells)
            {
                if (ci.CellTemplate.ColIndex == colIndex_CL && ci.CellTemplate.RowIndex >= startRow && ci.CellTemplate.RowIndex <= endRow)
                {
                    if (sView.Cells[ci.CellTemplate.RowIndex - 1, ci.CellTemplate.ColIndex - 1].Text.ToString() != ci.DefaultValue)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
