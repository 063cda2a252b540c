/*
 * Drives a two-sheet FarPoint form. When the form is bound it presets and locks cells. When the
 * user edits a cell it copies computed values into editable cells, and on a click it keeps one
 * pair of check cells mutually exclusive. It also validates both sheets. Cell positions are held
 * as text ids such as "BC_116" or as column letters, and are turned into row and column numbers on
 * each use. isValidDuLieuTK runs Validate_0 and then Validate_1, which mark bad cells pink and
 * colour the tabs; it then merges the caller's warning levels into the tab colours and fails when
 * either tab ends pink. The copies made by CellChange_0 and CellChange_1 fill the editable cells
 * that the validators later compare with their source cells within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Lớp thao tác cơ sở cho tờ khai
    /// </summary>
    public class PthuPsc01TT89Nckt309
    {
        /// <summary>
        /// The ct01 and ct03 check cells on sheet 0. AutoBindData_0 ticks them as an opposite pair,
        /// chosen by the period's TieuMucHachToanVal.
        /// </summary>
        private string cellId_ct01Val = "O_30", cellId_ct03Val = "Q_30";
        /// <summary>
        /// Each of these properties parses its id again on every access. Callers use element 1 of
        /// the result as the row and element 0 as the column of sView.Cells.
        /// </summary>
        private int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct01Val);
            }
        }

        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct03Val);
            }
        }

        /// <summary>
        /// The ct09 pair on sheet 0. AutoBindData_0 presets it from the agent tax code,
        /// ButtonClick_0 unticks one box when the other is ticked, and Validate_0 requires exactly
        /// one box ticked when an agent tax code is present.
        /// </summary>
        private string cellId_ct09_donvi = "AU_68";
        private int[] CellId_ct09_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09_donvi);
            }
        }

        private string cellId_ct09_daily = "AB_68";
        private int[] CellId_ct09_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09_daily);
            }
        }

        /// <summary>
        /// X31
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                // AutoBindData_0 writes a fixed code text here that goes with the ct01/ct03
                // choice.
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }

        /// <summary>
        /// ct17 BC_116
        /// </summary>
        private int[] CellId_ct17
        {
            get
            {
                // The id names column BC, row 116, the same column and row that Validate_0 passes
                // to checkData. AutoBindData_0 locks this cell on a supplementary ("B")
                // declaration.
                return GeneralFunctions.ArrayCellId("BC_116");
            }
        }

        /// <summary>
        /// E13
        /// </summary>
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_13");
            }
        }

        /// <summary>
        /// E19
        /// </summary>
        private int[] CellId_E19
        {
            get
            {
                // The E-column cells hold message texts. Validate_0 and Validate_1 read them with
                // HTKKFile.GetMessage, each from the sheet it is validating.
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }

        /// <summary>
        /// E25
        /// </summary>
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }

        /// <summary>
        /// E26
        /// </summary>
        private int[] CellId_E26
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_26");
            }
        }

        /// <summary>
        /// E27
        /// </summary>
        private int[] CellId_E27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_27");
            }
        }

        /// <summary>
        /// E28
        /// </summary>
        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_28");
            }
        }

        /// <summary>
        /// E29
        /// </summary>
        private int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_29");
            }
        }

        /// <summary>
        /// E32
        /// </summary>
        private int[] CellId_E32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_32");
            }
        }

        /// <summary>
        /// E37
        /// </summary>
        private int[] CellId_E37
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_37");
            }
        }

        /// <summary>
        /// E46
        /// </summary>
        private int[] CellId_E46
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_46");
            }
        }

        /// <summary>
        /// E47
        /// </summary>
        private int[] CellId_E47
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_47");
            }
        }

        /// <summary>
        /// Column indexes for the sheet 1 table checked by Validate_1. Subtracting one from
        /// ColumnLettersToIndex lets the value index sView.Cells directly, the same shift that
        /// checkData applies to template indexes.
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
        /// Column L holds the figure that Validate_1 compares column K against, and CellChange_1
        /// copies L into K.
        /// </summary>
        private int idxPL1_ColCt8_congthuc
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }

        #region AutoBind
        /// <summary>
        /// Hàm tự động thiết lập giá trị các control theo thông tin kỳ tính thuế, thông tin đăng ký thuế,...
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung trên tờ khai</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Only "1" and "3" are handled. Any other value leaves the ct01/ct03 boxes and X31
                // as they are.
                string value = PeriodInfo.TieuMucHachToanVal;
                switch (value)
                {
                    case "1":
                        {
                            sView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        }
                        break;
                    case "3":
                        {
                            sView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        }
                        break;
                }
                // If the agent has no tax code, both choices in the ct09 pair are cleared.
                // This keeps the agent box from staying ticked when there is no agent.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct09_donvi[1], CellId_ct09_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct09_daily[1], CellId_ct09_daily[0], true, "", false);
                }
                else
                {
                    // With an agent tax code, the agent box is ticked only on a fresh form. When
                    // the sheet was read from a data file, its saved choice is kept.
                    if (!sInfo.IsReadDataFile)
                        sView.Cells[CellId_ct09_daily[1], CellId_ct09_daily[0]].Value = true;
                }
                #region Neu la to khai bo sung thi lock ct17
                // On a supplementary declaration (LoaiToKhai "B") the ct17 cell is made read-only.
                // For any other type, its lock state is not touched here.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[CellId_ct17[1], CellId_ct17[0]].Locked = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The error is logged with the method name and then passed on, so a failed bind
                // still reaches the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Hàm khóa các cột của bảng trên sheet 1 khi là tờ khai bổ sung
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 1 may have no sheet info. In that case the method returns without touching
                // the sheet.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                if (sInfo == null)
                    return;
                #region LOCK KHONG CHO NHAP LIEU CAC COT TREN BANG
                // On a supplementary declaration, every column of the first table is locked
                // against input. For other types the table is left as it is.
                if (PeriodInfo.LoaiToKhai == "B")
                    GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], GeneralFunctions.getAllColumnsInTable(sInfo.Tables[0]), true, false, false);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellChange
        /// <summary>
        /// Hàm thực hiện các công việc khi giá trị của một cell thay đổi
        /// (Ví dụ: tính toán cho các chỉ tiêu có giá trị trên cell,...)
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung trên tờ khai</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="iRow">Index của hàng</param>
        /// <param name="iCol">Index của cột</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on whichever sheet is active rather than a fixed one, and ignores iCol;
                // only the edited row decides what is copied.
                int index = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[index];
                {
                    SheetView sView = winFpSpread.Sheets[index];

                    //cell "BC"
                    int colPlanAmount = HTKKFile.ColumnLettersToIndex("BN");
                    int colEditPlanAmount = HTKKFile.ColumnLettersToIndex("BC");
                    #region Copy gia tri ke hoach 2013 sang # 2014
                    // Each entry of rows pairs with the list at the same position in colByRows,
                    // and those lists hold target row numbers, not columns. For example, an edit
                    // in row 117 copies BN into BC for rows 119 and 121, while an edit in row 120
                    // copies only row 121.
                    int[] rows = {115,116,117,118,119,120};
                    int[][] colByRows = {
                        new int[]{117,119,121},
                        new int[]{117,119,121},
                        new int[]{119,121}, new int[]{119,121},
                        new int[]{121},
                        new int[]{121}                                      
                    };

                    int[] cols = colByRows[0];
                    for (int i = 0; i < rows.Length; i++)
                    {
                        if (iRow == rows[i])
                        {
                            cols = colByRows[i];
                            foreach (int col in cols)
                            {
                                // iRow is matched against rows as is, while each target is shifted
                                // down by one before indexing sView.Cells. Writing BC overwrites
                                // any manual value there. Validate_0 later checks BC against BN on
                                // rows 117, 119 and 121.
                                sView.Cells[col-1, colEditPlanAmount-1].Value = sView.Cells[col - 1, colPlanAmount - 1].Value;
                            }
                            // The row numbers are distinct, so the first match is the only one.
                            break;
                        }
                    }

                    #endregion

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm tự tính toán cho các chỉ tiêu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int index = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[index];
                {
                    SheetView sView = winFpSpread.Sheets[index];

                    // L is the source value and K its editable copy. Both indexes are shifted down
                    // by one when used.
                    int colAmount = HTKKFile.ColumnLettersToIndex("L");
                    int colEditAmount = HTKKFile.ColumnLettersToIndex("K");
                    // iCol is compared with the unshifted letter index, so only edits in column H
                    // or J copy the value. Edits anywhere else, K included, leave K as it is.
                    string[] colss ={ "H","J"};
                    for (int i = 0; i < colss.Length; i++)
                    {
                        if (iCol == HTKKFile.ColumnLettersToIndex(colss[i]))
                        {
                            // The value in L of the edited row is copied into K, which a user can
                            // then adjust. The tolerance check in Validate_1 compares K
                            // against L.
                            sView.Cells[Convert.ToInt32(iRow) - 1, colEditAmount - 1].Value = sView.Cells[Convert.ToInt32(iRow) - 1, colAmount - 1].Value;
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

        #endregion

        #region ButtonClick

        /// <summary>
        /// Hàm thực hiện các công việc khi button được click
        /// (Ví dụ: show ra form để nhập liệu...)
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung trên tờ khai</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="idxRow">Row index của button click</param>
        /// <param name="idxCol">Column index của button click</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only clicks on sheet 0 are handled; clicks on other sheets do nothing.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    //cell PL 01-4 radio group 
                    if (idxRow == CellId_ct09_daily[1] && idxCol == CellId_ct09_daily[0])
                    {
                        // Convert.ToBoolean turns an empty (null) cell value into false. Ticking
                        // one box of the pair unticks the other, but unticking leaves the other as
                        // it is, so both can end up clear, which Validate_0 then reports.
                        bool check = Convert.ToBoolean(sView.Cells[CellId_ct09_daily[1], CellId_ct09_daily[0]].Value);
                        if (check)
                            sView.Cells[CellId_ct09_donvi[1], CellId_ct09_donvi[0]].Value = false;
                    }
                    else
                        if (idxRow == CellId_ct09_donvi[1] && idxCol == CellId_ct09_donvi[0])
                        {
                            bool check = Convert.ToBoolean(sView.Cells[CellId_ct09_donvi[1], CellId_ct09_donvi[0]].Value);
                            if (check)
                                sView.Cells[CellId_ct09_daily[1], CellId_ct09_daily[0]].Value = false;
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

        #region Validate

        /// <summary>
        /// Validate dữ liệu trên các sheet của tờ khai
            /// </summary>
            /// <param name="winFpSpread">Đối tượng FpSpread</param>
            /// <param name="ToKhaiInfo">Thông tin khai báo kỹ thuật Tờ khai</param>
            /// <param name="TTinChung">Thông tin số liệu từ thông tin chung</param>
            /// <param name="PeriodInfo">Thông tin kỳ kê khai</param>
        /// <param name="HeaderInfo">Thông tin đầu mẫu tờ khai</param>
        /// <param name="levelWarning">Dik chứa cảnh báo của form</param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each validator sets its own tab colour first, and the loop below then adjusts
                // those colours from levelWarning, so this order matters.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Keys are tab indexes. Example: if Validate_1 left tab 1 white and levelWarning
                // holds 1→1, tab 1 turns yellow. If it holds 0→2, tab 0 turns pink and the method
                // returns false.
                foreach (KeyValuePair<int, int> key in levelWarning)
                {
                    int itemIndex = key.Key;
                    int itemValue = key.Value;
                    // Level 2 forces pink. Level 1 turns the tab yellow only if it is still white.
                    // Any other level sets the tab to white.
                    if (itemValue == 2 && winFpSpread.TabStrip[itemIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[itemIndex].BackColor = Color.Pink;
                    else if (itemValue == 1 && winFpSpread.TabStrip[itemIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[itemIndex].BackColor = Color.Yellow;
                    else if (itemValue != 1 && itemValue != 2)
                        winFpSpread.TabStrip[itemIndex].BackColor = Color.White;
                }
                #region Return ValidateError
                // Only pink counts as failure; a yellow tab still returns true. A level other than
                // 1 or 2 in levelWarning turns a tab white even after a validator made it pink, so
                // the result reflects the merged colours.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                { return false; }
                return true;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm thực hiện validate cho các control trên sheet có index = 0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Level for tab 0: 0 means no problem and 2 means an error. This method only ever
                // sets 0 or 2, and the tab colour at the end follows it.
                int current = 0;
                // Message texts are read from cells on sheet 0 before any check runs.
                string Mes = HTKKFile.GetMessage(sView, CellId_E19);
                string Mes91 = HTKKFile.GetMessage(sView, CellId_E25);
                string Mes94 = HTKKFile.GetMessage(sView, CellId_E29);
                string Met93 = HTKKFile.GetMessage(sView, CellId_E26);

                // checkData reports whether the static BC cell on row 116 differs from its
                // default. If it does while the form has no sheet 1 info, a message dialog is
                // shown and the sheet counts as an error.
                if (checkData(sView, sInfo, 116, 116)
                    && ToKhaiInfo.SheetInfos[1]==null)
                {
                    frmMessage msg68 = new frmMessage("0707", "3", "", "Thông báo");
                    msg68.ShowDialog();
                    current = 2;
                }
                // Convert.ToBoolean treats an empty value as false.
                bool check = Convert.ToBoolean(sView.Cells[CellId_ct09_donvi[1], CellId_ct09_donvi[0]].Value);
                bool check1 = Convert.ToBoolean(sView.Cells[CellId_ct09_daily[1], CellId_ct09_daily[0]].Value);

                // With an agent tax code, exactly one box of the pair must be ticked: both ticked
                // gets one message and neither ticked gets another. Without an agent tax code,
                // earlier marks on the pair are removed and no choice is required.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (check && check1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct09_daily[1], CellId_ct09_daily[0], Mes91, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct09_donvi[1], CellId_ct09_donvi[0], Mes91, 0);
                        current = 2;
                    }
                    else if (!check && !check1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct09_daily[1], CellId_ct09_daily[0], Mes, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct09_donvi[1], CellId_ct09_donvi[0], Mes, 0);
                        current = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct09_daily[1], CellId_ct09_daily[0], false);
                        HTKKFile.RemoveValidate(sView, CellId_ct09_donvi[1], CellId_ct09_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct09_daily[1], CellId_ct09_daily[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct09_donvi[1], CellId_ct09_donvi[0], false);
                }                
                
                // Rows 117, 119 and 121 of column BC are compared with the same rows of column BN,
                // the pairs that CellChange_0 fills.
                int[] col = { 117, 119, 121 };
                for (int i = 0; i < col.Length; i++)
                {
                    int[] CtId = GeneralFunctions.ArrayCellId("BC_" + col[i]);
                    int[] NsId = GeneralFunctions.ArrayCellId("BN_" + col[i]);
                    double ns = ConvertHelpers.ConvertToDouble(sView.Cells[NsId[1], NsId[0]].Value);
                    double ct = ConvertHelpers.ConvertToDouble(sView.Cells[CtId[1], CtId[0]].Value);
                    double sum = 0;
                    // The old mark is removed first, so a cell that now passes ends up unmarked.
                    HTKKFile.RemoveValidate(sView, CtId[1], CtId[0], false);

                    // The tolerance is 0.1% of |BN|, capped at 100000 on row 119 and at 5 on the
                    // other rows. Example: BN = 2,000,000 gives 2000 on row 119 and 5 on row 117,
                    // so BC = 2,000,006 fails on row 117 but would pass on row 119.
                    if (col[i] == 119)
                    {
                        sum = Math.Abs(ns) * 0.001 < 100000 ? Math.Abs(ns) * 0.001 : 100000;
                    }
                    else
                    {
                        sum = Math.Abs(ns) * 0.001 < 5 ? Math.Abs(ns) * 0.001 : 5;
                    }
                    // Only magnitudes are compared, so a BC value whose sign is opposite to BN's
                    // still passes when its size is within the tolerance.
                    if (Math.Abs(ct) > Math.Abs(ns) + sum || Math.Abs(ct) < Math.Abs(ns) - sum)
                    {
                        if (col[i] == 119)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CtId[1], CtId[0], Mes94, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CtId[1], CtId[0], Met93, 0);
                        }

                        current = 2;
                    }
                }
                // The levelWarning loop in isValidDuLieuTK can still change the tab 0 colour set
                // here.
                if (current == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (current == 1)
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
        /// Hàm thực hiện validate cho các control trên sheet có index = 1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                // Without sheet 1 info, the tab 1 colour is left unchanged.
                if (sInfo == null)
                    return;

                int current = 0;
                // The starting level comes from the caller's entry for tab 1; TryGetValue gives 0
                // when the key is missing. A preset 1 keeps the tab yellow unless a check below
                // raises it to 2.
                levelWarning.TryGetValue(1, out current);
                // These messages are read from the E cells of sheet 1, not sheet 0.
                string Mes = HTKKFile.GetMessage(sView, CellId_E19);
                string Mes95 = HTKKFile.GetMessage(sView, CellId_E37);
                string Mes601_2 = HTKKFile.GetMessage(sView, CellId_E46);
                string Mes601_1 = HTKKFile.GetMessage(sView, CellId_E47);
                string Mes096 = HTKKFile.GetMessage(sView, CellId_E32);
                
                HTKKCMCTableInfo table = (sInfo != null && sInfo.Tables != null && sInfo.Tables.Count > 0) ? sInfo.Tables[0] : null;
               if (table != null)
                {
                    // The template start row minus one is the zero-based row of the first data
                    // row. One sheet row is checked for each entry in RowsValues.
                    int startrow = table.Location.DataLocationTemplateRowStart - 1;
                    for (int row = 0; row < table.RowsValues.Count; row++)
                    {
                        string ct01 = sView.Cells[startrow + row, idxPL1_ColCt1].Text;
                        string ct02 = sView.Cells[startrow + row, idxPL1_ColCt2].Text;
                        string kyQuyetToan=sView.Cells[startrow + row, idxPL1_ColKyQt].Text;
                        double ct05 = ConvertHelpers.ConvertToDouble(sView.Cells[startrow + row, idxPL1_ColCt5].Value);
                        double ct07 = ConvertHelpers.ConvertToDouble(sView.Cells[startrow + row, idxPL1_ColCt7].Value);
                        double ct08_val = ConvertHelpers.ConvertToDouble(sView.Cells[startrow + row, idxPL1_ColCt8].Value);
                        double ct08_congthuc = ConvertHelpers.ConvertToDouble(sView.Cells[startrow + row, idxPL1_ColCt8_congthuc].Value);
                        // The tolerance for K against L is 0.1% of |L|, capped at 5. For example,
                        // L = 3000 gives 3, so K from 2997 to 3003 passes, while L = 1,000,000
                        // gives 5.
                        double sum = Math.Abs(ct08_congthuc) * 0.001 < 5 ? Math.Abs(ct08_congthuc) * 0.001 : 5;
                        //remove validate
                        HTKKFile.RemoveValidate(sView, startrow + row, idxPL1_ColCt1, false);
                        // These lines clear the marks on every column this loop can mark, so each
                        // run reflects only the current values.
                        HTKKFile.RemoveValidate(sView, startrow + row, idxPL1_ColCt2, false);
                        HTKKFile.RemoveValidate(sView, startrow + row, idxPL1_ColCt5, false);
                        HTKKFile.RemoveValidate(sView, startrow + row, idxPL1_ColCt8, false);
                        HTKKFile.RemoveValidate(sView, startrow + row, idxPL1_ColKyQt, false);
                        //begin check
                        if (string.IsNullOrEmpty(ct01))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColCt1, Mes, 0);
                            current = 2;
                        }
                        if (string.IsNullOrEmpty(ct02))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColCt2, Mes, 0);
                            current = 2;
                        }
                        // Column F must be filled, numeric and at least 2021, and the year test
                        // runs only after IsNumeric has accepted the text. For example, "2020"
                        // gets Mes601_2, "20a1" gets Mes601_1 and an empty cell gets Mes.
                        if (!string.IsNullOrEmpty(kyQuyetToan))
                        {
                            if (!GeneralFunctions.IsNumeric(kyQuyetToan))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColKyQt, Mes601_1, 0);
                                current = 2;
                            }
                            else if (ConvertHelpers.ConvertToInt(kyQuyetToan, 0) < 2021)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColKyQt, Mes601_2, 0);
                                current = 2;
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColKyQt, Mes, 0);
                            current = 2;
                        }

                        // In each row, the value in column H may not be smaller than the value in
                        // column J.
                        if (ct05 < ct07)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColCt5, Mes95, 0);
                            current = 2;
                        }
                        // Uses the same magnitude-only band as Validate_0: K fails when |K| lies
                        // outside |L| ± sum.
                        if (Math.Abs(ct08_val) > Math.Abs(ct08_congthuc) + sum || Math.Abs(ct08_val) < Math.Abs(ct08_congthuc) - sum)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, startrow + row, idxPL1_ColCt8, Mes096, 0);
                            current = 2;
                        }
                    }
                }
                // A level of 1 can come only from the caller's levelWarning entry, since the
                // checks here set only 2.
                if (current == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (current == 1)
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

        /// <summary>
        /// Kiem tra du lieu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="sInfo"></param>
        /// <param name="startRow"></param>
        /// <param name="endRow"></param>
        /// <returns></returns>
        private bool checkData(SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow)
        {
            // Column BC in the same numbering as the template indexes, which are shifted down by
            // one when reading sView.Cells.
            int colCT014 = HTKKFile.ColumnLettersToIndex("BC");
            foreach (HTKKCMCCellInfo cell in sInfo.StaticCells)
            {
                // Example: with startRow and endRow both 116, only the static cell in column BC at
                // template row 116 is tested.
                if (cell.CellTemplate.ColIndex == colCT014 && cell.CellTemplate.RowIndex >= startRow && cell.CellTemplate.RowIndex <= endRow)
                {
                    // Returns true at the first cell whose displayed text differs from its
                    // template default. Returns false when no cell in the range differs or no
                    // static cell lies in the range.
                    if (sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.ToString() != cell.DefaultValue)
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
