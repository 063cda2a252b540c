/*
 * Drives a two-sheet FarPoint Spread form. Sheet 0 holds the main declaration with payment-method
 * checkboxes and province and bank pickers. Sheet 1 holds an appendix table whose rows carry two
 * month values that are checked against the declaration period. Binding fills the settlement and
 * notice fields and locks column J, then writes the period's month count and recomputes each
 * appendix row's month count and out-of-period flags; the cell-change, click, enter-cell, button
 * and F3 key handlers keep cells, notes, locks and autocomplete lists in step as the user edits.
 * Validation only colours the sheet tabs and marks bad or repeated tax codes in the appendix, and
 * most handlers catch and log exceptions, so a failure silently ends the rest of that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Reflection;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// No shown method changes any field after construction, so the handlers share only fixed cell
    /// positions and colours and can run in any order; each one reads and writes the spreadsheet
    /// directly.
    /// </summary>
    public class IncomeTaxSettlementSheet
    {

        #region Variable
        /// <summary>
        /// HTML colour strings given to ColorTranslator.FromHtml: the pale blue marks cells the
        /// user cannot edit and white marks editable ones, and ButtonClick_0 switches between them
        /// together with Locked.
        /// </summary>
        string MA_COLOR_LOCKED = "#e8f5ff";
        string MA_COLOR_UNLOCK = "#FFFFFF";
        private Dictionary<string, string> dicDMNganHangTmp = new Dictionary<string, string>();
        /// <summary>
        /// Each cell ID becomes an array read as [0] = column and [1] = row and indexed straight
        /// into Cells, so these positions are zero-based; handlers that get one-based event
        /// positions add 1 before comparing. W_17 is where AutoBindData_1 writes the period's month
        /// count on sheet 1.
        /// </summary>
        private int[] cellChenhLechSoThang = GeneralFunctions.ArrayCellId("W_17");
        /// <summary>
        /// Notice number and date cells on sheet 0, filled or blanked by AutoBindData_0 depending
        /// on the declaration kind.
        /// </summary>
        private int[] cellSoTB = GeneralFunctions.ArrayCellId("F_10");
        private int[] cellNgayTB = GeneralFunctions.ArrayCellId("N_10");

        /// <summary>
        /// Settlement name and code cells, written only when the period carries a settlement code.
        /// </summary>
        private int[] cellTenQuyetToan = GeneralFunctions.ArrayCellId("F_11");
        private int[] cellMaQuyetToan = GeneralFunctions.ArrayCellId("AA_12");


        /// <summary>
        /// Payment block: D_149 and D_153 are the two checkboxes ButtonClick_0 keeps exclusive,
        /// H_149 gets the account holder name, G_151 and O_151 are the province and bank pickers
        /// whose F3 lists KeyPress builds, and AA_151 holds the province code that filters the bank
        /// list.
        /// </summary>
        private int[] cellChuyenKhoan = GeneralFunctions.ArrayCellId("D_149");
        private int[] cellTenChuTK = GeneralFunctions.ArrayCellId("H_149");
        private int[] cellTienMat = GeneralFunctions.ArrayCellId("D_153");
        private int[] cellComboTinh = GeneralFunctions.ArrayCellId("G_151");
        private int[] cellMaTinh = GeneralFunctions.ArrayCellId("AA_151");
        private int[] cellComboNH = GeneralFunctions.ArrayCellId("O_151");

        /// <summary>
        /// Amount cells whose notes CellClick_0 and EnterCell_0 clear and show; cell29 gets its
        /// note only while its value is zero.
        /// </summary>
        private int[] cell29 = GeneralFunctions.ArrayCellId("M_99");
        private int[] cell34 = GeneralFunctions.ArrayCellId("M_109");
        private int[] cell35 = GeneralFunctions.ArrayCellId("M_110");
        private int[] cell40 = GeneralFunctions.ArrayCellId("M_115");
        private int[] cell41 = GeneralFunctions.ArrayCellId("M_116");
        private int[] cell44 = GeneralFunctions.ArrayCellId("M_124");
        private int[] cell46 = GeneralFunctions.ArrayCellId("M_126");
        private int[] cell47 = GeneralFunctions.ArrayCellId("M_127");

        /// <summary>
        /// Methods below treat ColumnLettersToIndex results as one-based and subtract 1 before
        /// indexing Cells.
        /// </summary>
        private int col5 = HTKKFile.ColumnLettersToIndex("J");
        private int col7 = HTKKFile.ColumnLettersToIndex("M");
        private int col8_1 = HTKKFile.ColumnLettersToIndex("O");
        private int col8_1Ma = HTKKFile.ColumnLettersToIndex("AC");
        private int col9 = HTKKFile.ColumnLettersToIndex("Q");
        private int col9Ma = HTKKFile.ColumnLettersToIndex("AE");

        #endregion

        #region override for bind data

        /// <summary>
        /// Bind settlement and notice data from HTKKPeriodInfo
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            // Every step shares one try, so an exception in any step, such as the cast below
            // failing when G_151 does not hold a combo cell, skips the remaining steps and is only
            // logged.
            try
            {
                // An empty or null settlement code leaves whatever name and code the cells already
                // hold.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellTenQuyetToan[1], cellTenQuyetToan[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellMaQuyetToan[1], cellMaQuyetToan[0]].Value = PeriodInfo.MaQuyetToan;
                }
                // Column J of the last table on sheet 0 is locked before the user can edit it.
                LuonKhoaCot5(sView, ToKhaiInfo);

                FarPoint.Win.Spread.CellType.ComboBoxCellType cbo = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                // The cell's existing combo type is changed and assigned back; Editable lets text
                // be typed into the province picker rather than only chosen from its list.
                cbo = (FarPoint.Win.Spread.CellType.ComboBoxCellType)sView.Cells[cellComboTinh[1], cellComboTinh[0]].CellType;
                cbo.Editable = true;
                sView.Cells[cellComboTinh[1], cellComboTinh[0]].CellType = cbo;

                // For declaration kind C the notice number and date are blanked rather than taken
                // from the period; every other kind copies them.
                if (PeriodInfo.LoaiToKhai == "C")
                {
                    sView.Cells[cellSoTB[1], cellSoTB[0]].Value = "";
                    sView.Cells[cellNgayTB[1], cellNgayTB[0]].Value = "";
                }
                else
                {
                    if(!string.IsNullOrEmpty(PeriodInfo.SoTB))
                        sView.Cells[cellSoTB[1], cellSoTB[0]].Value = PeriodInfo.SoTB;
                    else
                        sView.Cells[cellSoTB[1], cellSoTB[0]].Value = "";

                    // The literal is a date mask with no digits filled in, treated like a missing
                    // date so the cell is blanked instead of showing bare slashes; a null NgayTb
                    // differs from it and is written as is.
                    if("  /  /" != PeriodInfo.NgayTb)
                        sView.Cells[cellNgayTB[1], cellNgayTB[0]].Value = PeriodInfo.NgayTb;
                    else
                        sView.Cells[cellNgayTB[1], cellNgayTB[0]].Value = "";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the inclusive month count of the declaration period to W_17, then recomputes
        /// columns AB, X and Y for every appendix row by passing row -1. For months 03 to 12 of one
        /// year the count is 12 - 3 + 1 = 10.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                int chenhLechThang = TinhSoThang(PeriodInfo.TuThang, PeriodInfo.DenThang);
                sView.Cells[cellChenhLechSoThang[1], cellChenhLechSoThang[0]].Value = chenhLechThang;
                // tinh cot 16 + cot 17
                TinhCot16VaCot17TuPL_02_1(winFpSpread, ToKhaiInfo, PeriodInfo, -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region override for Cell Change event

        /// <summary>
        /// cell change for any event when it fire
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Only edits in columns E, O or Q of sheet 1 trigger a recomputation, and only of the
            // edited row; iRow goes through unchanged because TinhCot16VaCot17TuPL_02_1 treats its
            // row as one-based. Edits in any other column change nothing here.
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                // These locals repeat the class-level column numbers; E is included as well, so
                // editing a row's code also recomputes that row's AB, X and Y.
                int col8_1 = HTKKFile.ColumnLettersToIndex("O");
                int col9 = HTKKFile.ColumnLettersToIndex("Q");
                int col4 = HTKKFile.ColumnLettersToIndex("E");
                if (iCol == col4 || iCol == col8_1 || iCol == col9)
                {
                    TinhCot16VaCot17TuPL_02_1(winFpSpread, ToKhaiInfo, PeriodInfo, (int)iRow);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// show note messages for the clicked cell
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The message file is loaded on every click from a relative path; unlike most handlers
            // this one has no try/catch, so a load or lookup failure reaches the caller.
            XMLMessage msg = new XMLMessage("../Project/Message.xml");

            // The five notes are cleared first, so at most the clicked cell shows a note
            // afterwards.
            winFpSpread.Sheets[0].Cells[cell34[1], cell34[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell35[1], cell35[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell29[1], cell29[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell40[1], cell40[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell47[1], cell47[0]].Note = "";

            // iRow and iCol arrive one-based, hence the + 1 against the zero-based stored
            // position; each code passed to GetMessage is a key into Message.xml.
            if ((int)iRow == cell34[1] + 1 && (int)iCol == cell34[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell34[1], cell34[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell34[1], cell34[0]].Note = msg.GetMessage("0640");
            }
            if ((int)iRow == cell35[1] + 1 && (int)iCol == cell35[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell35[1], cell35[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell35[1], cell35[0]].Note = msg.GetMessage("0641");
            }
            if ((int)iRow == cell29[1] + 1 && (int)iCol == cell29[0] + 1)
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                object a = sView.Cells[cell29[1], cell29[0]].Value;
                // The hint for cell29 appears only while its value converts to zero; a non-zero
                // amount leaves the note empty after the clearing above.
                if (ConvertHelpers.ConvertToDouble(a) == 0)
                {
                    winFpSpread.Sheets[0].Cells[cell29[1], cell29[0]].NoteStyle = NoteStyle.PopupStickyNote;
                    winFpSpread.Sheets[0].Cells[cell29[1], cell29[0]].Note = msg.GetMessage("0643");
                }
            }
            if ((int)iRow == cell40[1] + 1 && (int)iCol == cell40[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell40[1], cell40[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell40[1], cell40[0]].Note = msg.GetMessage("0644");
            }
            if ((int)iRow == cell47[1] + 1 && (int)iCol == cell47[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell47[1], cell47[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell47[1], cell47[0]].Note = msg.GetMessage("0645");
            }
        }


        /// <summary>
        /// show tooltip message for warning
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void EnterCell_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Same clearing and note logic as CellClick_0, run when the cursor enters a cell, with
            // one extra case for the province picker at the end.
            XMLMessage msg = new XMLMessage("../Project/Message.xml");

            winFpSpread.Sheets[0].Cells[cell34[1], cell34[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell35[1], cell35[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell29[1], cell29[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell40[1], cell40[0]].Note = "";
            winFpSpread.Sheets[0].Cells[cell47[1], cell47[0]].Note = "";

            if ((int)iRow == cell34[1] + 1 && (int)iCol == cell34[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell34[1], cell34[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell34[1], cell34[0]].Note = msg.GetMessage("0640");
            }
            if ((int)iRow == cell35[1] + 1 && (int)iCol == cell35[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell35[1], cell35[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell35[1], cell35[0]].Note = msg.GetMessage("0641");
            }
            if ((int)iRow == cell29[1] + 1 && (int)iCol == cell29[0] + 1)
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                object a = sView.Cells[cell29[1], cell29[0]].Value;
                if (ConvertHelpers.ConvertToDouble(a) == 0)
                {
                    winFpSpread.Sheets[0].Cells[cell29[1], cell29[0]].NoteStyle = NoteStyle.PopupStickyNote;
                    winFpSpread.Sheets[0].Cells[cell29[1], cell29[0]].Note = msg.GetMessage("0643");
                }
            }
            if ((int)iRow == cell40[1] + 1 && (int)iCol == cell40[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell40[1], cell40[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell40[1], cell40[0]].Note = msg.GetMessage("0644");
            }
            if ((int)iRow == cell47[1] + 1 && (int)iCol == cell47[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cell47[1], cell47[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cell47[1], cell47[0]].Note = msg.GetMessage("0645");
            }
            // Entering the province picker G_151 shows message 0647; this case exists only in
            // EnterCell_0, not in CellClick_0.
            if ((int)iRow == cellComboTinh[1] + 1 && (int)iCol == cellComboTinh[0] + 1)
            {
                winFpSpread.Sheets[0].Cells[cellComboTinh[1], cellComboTinh[0]].NoteStyle = NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[cellComboTinh[1], cellComboTinh[0]].Note = msg.GetMessage("0647");
            }
        }
        #endregion

        #region override for Buttton Click event


        /// <summary>
        /// consist about all event of button when click
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // idxRow and idxCol are compared with the stored positions directly, so this handler
            // gets zero-based indices, unlike the click and enter handlers. Each branch reads the
            // checkbox as it stands when the handler runs and sets the dependent cells to match.
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // Tilde-separated cell IDs: the first list holds the cells that depend on bank
                // transfer (O_149 and the pickers G_151 and O_151), the second the cells that
                // depend on cash.
                string flagDotCheckBox = "O_149~G_151~O_151";
                string flagTienMatCheckBox = "H_153~O_153~F_155~O_155~G_157";
                // Bank transfer and cash are mutually exclusive. Ticking one unticks the other and
                // empties and relocks its dependent cells.
                // Every toggle, ticked or not, empties its dependent cells and relocks or unlocks
                // them.
                if (idxRow == cellChuyenKhoan[1] && idxCol == cellChuyenKhoan[0])
                {
                    string[] arrkey = flagDotCheckBox.Split('~');
                    // Convert.ToBoolean turns a null cell value into false, so an untouched
                    // checkbox counts as unticked.
                    bool isChuyenKhoan = Convert.ToBoolean(sView.Cells[cellChuyenKhoan[1], cellChuyenKhoan[0]].Value);
                    if(isChuyenKhoan)
                    {
                        sView.Cells[cellTienMat[1], cellTienMat[0]].Value = false;
                        foreach (string keyTM in flagTienMatCheckBox.Split('~'))
                        {
                            int[] rcTM = GeneralFunctions.ArrayCellId(keyTM);
                            sView.Cells[rcTM[1], rcTM[0]].Locked = true;
                            sView.Cells[rcTM[1], rcTM[0]].Text = "";
                            sView.Cells[rcTM[1], rcTM[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        }
                        // The holder name is filled from the taxpayer name with diacritics removed
                        // and upper-cased, so ticking transfer overwrites any holder name typed
                        // earlier.
                        sView.Cells[cellTenChuTK[1], cellTenChuTK[0]].Value = GeneralFunctions.RemoveDiacritics(TTinChung.tenNNT).ToUpper();
                    }
                    else
                    {
                        // Unticking transfer blanks the holder name, and the loop below then locks
                        // the transfer cells.
                        sView.Cells[cellTenChuTK[1], cellTenChuTK[0]].Value = "";
                    }
                    foreach (string key in arrkey)
                    {
                        int[] rowcol = GeneralFunctions.ArrayCellId(key);
                        // Example: after ticking transfer, O_149, G_151 and O_151 are empty,
                        // editable and white; after unticking, the same three cells are empty,
                        // locked and pale blue.
                        sView.Cells[rowcol[1], rowcol[0]].Locked = !isChuyenKhoan;
                        sView.Cells[rowcol[1], rowcol[0]].Text = "";
                        sView.Cells[rowcol[1], rowcol[0]].BackColor = (!isChuyenKhoan) ? ColorTranslator.FromHtml(MA_COLOR_LOCKED) : ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                    }
                }


                // Unticking cash does not reset the bank-transfer side. Only ticking it clears the
                // transfer checkbox, the account holder and the transfer cells.
                if (idxRow == cellTienMat[1] && idxCol == cellTienMat[0])
                {
                    string[] arrkey = flagTienMatCheckBox.Split('~');
                    bool isTienMat = Convert.ToBoolean(sView.Cells[cellTienMat[1], cellTienMat[0]].Value);
                    if (isTienMat)
                    {
                        // Unticking the other checkbox here also empties and relocks its
                        // dependent cells.
                        sView.Cells[cellChuyenKhoan[1], cellChuyenKhoan[0]].Value = false;
                        // The holder name belongs to the transfer side, so it is blanked along
                        // with the transfer cells.
                        sView.Cells[cellTenChuTK[1], cellTenChuTK[0]].Value = "";
                        foreach (string keyCK in flagDotCheckBox.Split('~'))
                        {
                            int[] rcCK = GeneralFunctions.ArrayCellId(keyCK);
                            sView.Cells[rcCK[1], rcCK[0]].Locked = true;
                            sView.Cells[rcCK[1], rcCK[0]].Text = "";
                            sView.Cells[rcCK[1], rcCK[0]].BackColor = ColorTranslator.FromHtml(MA_COLOR_LOCKED);
                        }

                    }
                    
                    // The cash cells follow isTienMat the same way the transfer cells follow
                    // isChuyenKhoan above.
                    foreach (string key in arrkey)
                    {
                        int[] rowcol = GeneralFunctions.ArrayCellId(key);
                        sView.Cells[rowcol[1], rowcol[0]].Locked = !isTienMat;
                        sView.Cells[rowcol[1], rowcol[0]].Text = "";
                        sView.Cells[rowcol[1], rowcol[0]].BackColor = (!isTienMat) ? ColorTranslator.FromHtml(MA_COLOR_LOCKED) : ColorTranslator.FromHtml(MA_COLOR_UNLOCK);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region override for Warning event & table validate

        /// <summary>
        /// validate dữ liệu khi lưu hồ sơ
        /// nếu return False -> không lưu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs the main-sheet check, then the appendix check. Both only colour tabs and mark
            // cells, and the result is true in every case, so this method never stops a save.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL2_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// warning event for any sheet
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        private void checkTKChinh(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // TryGetValue leaves level at 0 when key 0 is missing, which gives a white tab; 2
                // gives pink and 1 yellow. No cell of the main sheet is examined here, so the
                // colour comes only from the level passed in.
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void checkPL2_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The appendix starts from the level passed in under key 1, and the loop can only
                // raise it to 2, so a passed-in 1 stays yellow unless a tax-code error is found.
                int level = 0;
                levelWarning.TryGetValue(1, out level);
                // kiem tra ma so thue
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // A missing appendix sheet info ends the check and leaves the tab colour as it
                // was.
                if (sheetInfo == null) return;

                int col4 = HTKKFile.ColumnLettersToIndex("E");

                HTKKCMCTableInfo tableInfopl1_6_1 = sheetInfo.Tables[0];
                // The template start row is one-based, so row i of the table is sheet index
                // firstRow + i - 1, and col4 - 1 is the zero-based index of column E.
                int firstRow_pl1_6_1 = tableInfopl1_6_1.Location.DataLocationTemplateRowStart;

                // The warning texts are read from cells of the appendix sheet itself through
                // HTKKFile.GetMessage: E_15 for an invalid code and E_49 for a repeated one.
                string messageMa = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string messageTrung = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string messageTonTai = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49"));

                for (int i = 0; i < tableInfopl1_6_1.RowsValues.Count; i++)
                {
                    // Earlier marks on the cell are removed first, so a code fixed since the last
                    // check loses its pink warning before the tests run again.
                    HTKKFile.RemoveValidate(sView, firstRow_pl1_6_1 + i - 1, col4 - 1, false);

                    string maBH = sView.Cells[firstRow_pl1_6_1 + i - 1, col4 - 1].Text.Trim();

                    if (!string.IsNullOrEmpty(maBH))
                    {
                        // A count above one is taken as a repeated code; the test runs for each
                        // row, so each row whose lookup count exceeds one gets marked.
                        List<int> ListIndexTrungs = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tableInfopl1_6_1, col4, maBH);
                        if (ListIndexTrungs.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, (firstRow_pl1_6_1 + i - 1), (col4 - 1), messageTonTai);
                            level = 2;
                        }
                    }


                    // The format check runs separately from the repeat check, so one code can be
                    // marked by both; a blank cell skips both checks.
                    if (!string.IsNullOrEmpty(maBH) && !ValidateBase.CheckMaSoThue(maBH))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (firstRow_pl1_6_1 + i - 1), (col4 - 1), messageMa);
                        level = 2;
                    }
                }
                // Tab 1 uses the same level-to-colour mapping as the main sheet.
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region override for load ToKhai from xml FileCheck

        /// <summary>
        /// Thay đổi sheetInfo sau khi import file xml 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Both sheets are reindexed against their sheet infos after an XML import inside
                // one try, so a failure on sheet 0 leaves sheet 1 not reindexed.
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
                GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// thay doi tinh
        /// </summary>
        /// <param name="maCQTCapCuc"></param>
        /// <param name="sView"></param>
        /// <param name="row"></param>
        /// <param name="colTenTinh"></param>
        /// <param name="colMaTinh"></param>
        public void ThayDoiTinhTheoCQT(string maCQTCapCuc, FarPoint.Win.Spread.SheetView sView, int row, int colTenTinh, int colMaTinh)
        {
            try
            {
                // This code is handled apart from all others: the province name cell is only
                // unlocked, and its current name and code are kept for the user to set.
                if (maCQTCapCuc == "82500")
                {
                    sView.Cells[row - 1, colTenTinh - 1].Locked = false;
                    return;
                }
                // An empty code leaves both cells, their values and the lock untouched.
                if (string.IsNullOrEmpty(maCQTCapCuc))
                {
                    return;
                }

                // From here both cells are cleared and the name unlocked before the lookup, so a
                // later failure, such as Substring throwing on a code shorter than three
                // characters, leaves them blank and editable.
                sView.Cells[row - 1, colTenTinh - 1].Value = "";
                sView.Cells[row - 1, colTenTinh - 1].Locked = false;
                sView.Cells[row - 1, colMaTinh - 1].Value = "";

                // Ma tinh dua theo 3 ki tu dau cua cqt cap cuc
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(maCQTCapCuc.Substring(0, 3)) ? maCQTCapCuc.Substring(0, 3) : "";

                // dicTinhTP maps province name to code, so the first three characters are kept
                // only when they equal some code and are otherwise replaced by an empty maTinh.
                // Example: a code beginning 123 gives maTinh 123 only if a province has code 123.
                if (!string.IsNullOrEmpty(maCQTCapCuc))
                {
                    // With no match, FirstOrDefault returns the default pair, whose Key is null,
                    // so the name cell gets null and the code cell an empty string; in both
                    // outcomes the name cell is then locked.
                    KeyValuePair<string, string> resultTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh);

                    sView.Cells[row - 1, colTenTinh - 1].Value = resultTinh.Key;
                    sView.Cells[row - 1, colMaTinh - 1].Value = maTinh;

                    sView.Cells[row - 1, colTenTinh - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Method
        /// <summary>
        /// khoa cột 5
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        public void LuonKhoaCot5(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Only the last table on sheet 0 is used: for each of its data rows the column J
                // cell is locked, starting at the one-based template start row. With 3 rows
                // starting at row 40, indices 39, 40 and 41 are locked.
                HTKKCMCTableInfo tableInfon1_2 = ToKhaiInfo.SheetInfos[0].Tables[ToKhaiInfo.SheetInfos[0].Tables.Count - 1];
                int col5 = HTKKFile.ColumnLettersToIndex("J");
                int firstRow = tableInfon1_2.Location.DataLocationTemplateRowStart;

                for (int i = 0; i < tableInfon1_2.RowsValues.Count; i++)
                {
                    sView.Cells[firstRow + i - 1, col5 - 1].Locked = true;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Tính chênh lệch số tháng
        /// </summary>
        /// <param name="tuThang"></param>
        /// <param name="denThang"></param>
        public int TinhSoThang(string tuThang, string denThang)
        {
            try
            {
                // Either month missing gives 0 instead of a count.
                if (string.IsNullOrEmpty(tuThang) || string.IsNullOrEmpty(denThang))
                    return 0;

                // Both inputs are MM/yyyy, and the count includes both ends, with each year
                // counted as 12 months. Example: month 11 of one year to month 2 of the next gives
                // (1 × 12) + 2 − 11 + 1 = 4. The same month gives 1, and an end before the start
                // gives zero or less.
                DateTime ngaytb1 = ConvertHelpers.ConvertToDateTime2(denThang, "MM/yyyy");
                DateTime ngaytb2 = ConvertHelpers.ConvertToDateTime2(tuThang, "MM/yyyy");
                int chenhlechThang = ((ngaytb1.Year - ngaytb2.Year) * 12) + ngaytb1.Month - ngaytb2.Month + 1;
                return chenhlechThang;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // A parse or other exception is logged and gives 0, the same as missing input, so
                // callers cannot tell the two apart.
                return 0;
            }
        }

        /// <summary>
        /// Fills the derived cells of appendix rows on sheet 1: AB gets the inclusive month count
        /// from column O to column Q, X is 1 when O's month lies outside the declaration period and
        /// 0 otherwise, and Y does the same for Q. A row below 0 recomputes every table row;
        /// otherwise row is a one-based sheet row and only that row is recomputed.
        /// </summary>
        public void TinhCot16VaCot17TuPL_02_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, int row)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
                int firstRow = tableInfo.Location.DataLocationTemplateRowStart;


                int col8 = HTKKFile.ColumnLettersToIndex("O");
                int col9 = HTKKFile.ColumnLettersToIndex("Q");
                int col15 = HTKKFile.ColumnLettersToIndex("AB");
                int col16 = HTKKFile.ColumnLettersToIndex("X");
                int col17 = HTKKFile.ColumnLettersToIndex("Y");

                // Each MM/yyyy value gets a 01/ prefix so it parses as the first day of its month,
                // making every comparison month against month with both period bounds inclusive.
                DateTime ngaytuThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.TuThang, "dd/MM/yyyy");
                DateTime ngayDenThang = ConvertHelpers.ConvertToDateTime2("01/" + PeriodInfo.DenThang, "dd/MM/yyyy");

                if (row < 0)
                {
                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        string valueCot8 = sView.Cells[firstRow + i - 1, col8 - 1].Text.Trim();
                        string valueCot9 = sView.Cells[firstRow + i - 1, col9 - 1].Text.Trim();
                        DateTime ngaytb_hdThue = ConvertHelpers.ConvertToDateTime2("01/" + valueCot8, "dd/MM/yyyy");
                        DateTime ngaytb_hdBH = ConvertHelpers.ConvertToDateTime2("01/" + valueCot9, "dd/MM/yyyy");
                        // In this full pass a row with either month blank is skipped and keeps its
                        // old AB, X and Y values.
                        if (!string.IsNullOrEmpty(valueCot8) && !string.IsNullOrEmpty(valueCot9))
                        {
                            int chenhLech = TinhSoThang(valueCot8, valueCot9);
                            sView.Cells[firstRow + i - 1, col15 - 1].Value = chenhLech;

                            // Example: a period from 01 to 12 of one year, O in month 03 of that
                            // year and Q in month 02 of the next. X = 0, Y = 1 because Q is after
                            // the period end, and AB = 12 + 2 − 3 + 1 = 12.
                            int flagCol16 = (DateTime.Compare(ngaytb_hdThue, ngaytuThang) < 0 || DateTime.Compare(ngayDenThang, ngaytb_hdThue) < 0) ? 1 : 0;
                            sView.Cells[firstRow + i - 1, col16 - 1].Value = flagCol16;

                            int flagCol17 = (DateTime.Compare(ngaytb_hdBH, ngaytuThang) < 0 || DateTime.Compare(ngayDenThang, ngaytb_hdBH) < 0) ? 1 : 0;
                            sView.Cells[firstRow + i - 1, col17 - 1].Value = flagCol17;
                        }
                    }
                }
                else
                {
                    string valueCot8 = sView.Cells[row - 1, col8 - 1].Text.Trim();
                    string valueCot9 = sView.Cells[row - 1, col9 - 1].Text.Trim();
                    DateTime ngaytb_hdThue = ConvertHelpers.ConvertToDateTime2("01/" + valueCot8, "dd/MM/yyyy");
                    DateTime ngaytb_hdBH = ConvertHelpers.ConvertToDateTime2("01/" + valueCot9, "dd/MM/yyyy");
                    if (!string.IsNullOrEmpty(valueCot8) && !string.IsNullOrEmpty(valueCot9))
                    {
                        int chenhLech = TinhSoThang(valueCot8, valueCot9);
                        sView.Cells[row - 1, col15 - 1].Value = chenhLech;

                        int flagCol16 = (DateTime.Compare(ngaytb_hdThue, ngaytuThang) < 0 || DateTime.Compare(ngayDenThang, ngaytb_hdThue) < 0) ? 1 : 0;
                        sView.Cells[row - 1, col16 - 1].Value = flagCol16;

                        int flagCol17 = (DateTime.Compare(ngaytb_hdBH, ngaytuThang) < 0 || DateTime.Compare(ngayDenThang, ngaytb_hdBH) < 0) ? 1 : 0;
                        sView.Cells[row - 1, col17 - 1].Value = flagCol17;
                    }
                    else
                    {
                        // Unlike the full pass, a single row with a blank month has AB reset to 0,
                        // while X and Y keep their previous values.
                        sView.Cells[row - 1, col15 - 1].Value = 0;
                    }

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Tinh lai cot16 va 17 khi bam Kiem tra du lieu hoac bam sang To khai khac xong quay lai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableInfopl1_6_1 = sheetInfo.Tables[0];
                // Runs only when the appendix holds exactly one row. That row is taken to be sheet
                // row 38, which is index 37 as used by ClearData_1.
                if (tableInfopl1_6_1.RowsValues.Count == 1)
                {
                    TinhCot16VaCot17TuPL_02_1(winFpSpread, ToKhaiInfo, PeriodInfo, 38);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes to sheet 1 whatever number of rows the appendix table holds; ToKhaiInfo and
        /// PeriodInfo are not read.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int col15 = HTKKFile.ColumnLettersToIndex("AB");
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[1];
                // Index 37 is sheet row 38, the first appendix data row used by
                // UpdateFormula_1. Only its month count is reset; the flags are untouched.
                sView.Cells[37, col15 - 1].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// lay danh sach ngan hang trong xml
        /// </summary>
        /// <param name="maTinh"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetDM(string maTinh)
        {
            try
            {
                // The bank list file sits under HTKKConfig.INTERFACE_INI; a missing file returns
                // null rather than an empty dictionary.
                string pathToFile = HTKKConfig.INTERFACE_INI + @"\DM_Tinh_NganHang.xml";
                // [key: mã, value: tên]
                Dictionary<string, string[]> tmpDmsNH = new Dictionary<string, string[]>();
                // [key: mã, value: tên]
                Dictionary<string, string> dicDMNganHang = new Dictionary<string, string>();

                XmlDocument xmlDM02 = new XmlDocument();
                // A null XmlResolver stops Load from fetching external entities or DTDs the file
                // refers to.
                xmlDM02.XmlResolver = null;

                if (!File.Exists(pathToFile))
                {
                    return null;
                }

                xmlDM02.Load(pathToFile);

                XmlNodeList nodeList = xmlDM02.GetElementsByTagName("Item");

                foreach (XmlNode node in nodeList)
                {
                    // Each Item needs the MaNH, TenNH and MaTinh attributes; if any is missing the
                    // access throws, and the catch returns null for the whole list.
                    string key = node.Attributes["MaNH"].Value;
                    string value = node.Attributes["TenNH"].Value;
                    string maNHTinh = node.Attributes["MaTinh"].Value;
                    // An empty province code keeps every bank, otherwise only banks whose MaTinh
                    // equals it. Two kept items with the same MaNH make Add throw, which also ends
                    // in null.
                    if (maTinh == "" || maTinh == maNHTinh)
                    {
                        dicDMNganHang.Add(key, value);
                    }
                }

                return dicDMNganHang;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion


        /// <summary>
        /// Handles F3 on sheet 0, whatever idxSheet is. On the bank picker O_151 it offers the
        /// banks of the province code in AA_151, or all banks when that cell is empty; on the
        /// province picker G_151 it offers every province. idxRow and idxCol are one-based here,
        /// and other keys do nothing.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                if (keyData == Keys.F3)
                {
                    if (idxRow == cellComboNH[1] + 1 && idxCol == cellComboNH[0] + 1)
                    {
                        string maTinh = sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text;
                        GeneralFunctions.ComboAutocomplete(sView, idxRow - 1, idxCol - 1, GetDM(maTinh));
                    }

                    if (idxRow == cellComboTinh[1] + 1 && idxCol == cellComboTinh[0] + 1)
                    {
                        Dictionary<string, string> dicTinh = new Dictionary<string, string>();
                        // dicTinhTP maps name to code, so it is inverted into code to name for the
                        // picker; two provinces sharing a code would make Add throw.
                        foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.dicTinhTP)
                        {
                            dicTinh.Add(item.Value, item.Key);
                        }

                        GeneralFunctions.ComboAutocomplete(sView, idxRow - 1, idxCol - 1, dicTinh);
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other handlers, the exception is rethrown after logging, so the
                // caller sees it.
                throw ex;
            }
        }
    }
}
