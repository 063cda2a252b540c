/*
 * Fills defaults into the first sheet of a FarPoint Spread tax form, rewrites its calculated
 * formulas as cells change, keeps two checkboxes on row 57 exclusive, and validates what was
 * entered. Cells are named by strings such as "AV_75", which GeneralFunctions.ArrayCellId turns
 * into a pair read as index 0 = column and index 1 = row, since Cells takes row first.
 * AutoBindData_0 writes the currency code into BG_61, and CellChange_0 and ValidateSheet later
 * read it to pick rounding precision and tolerances. isValidDuLieuTK runs ValidateSheet and then
 * decides its result from the tab colours left behind. Every public method logs an exception under
 * its own name and rethrows it.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using System.Reflection;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides fixed cell addresses, so one instance can serve repeated calls on the
    /// same spread.
    /// </summary>
    public class TaxFormSheet
    {
        /// <summary>
        /// Cell address strings for the three row-30 checkboxes, the two row-57 checkboxes and
        /// three message cells in column E; the matching int[] properties below parse them on each
        /// access.
        /// </summary>
        string cellId_O30 = "O_30";
        string cellId_P30 = "P_30";
        string cellId_Q30 = "Q_30";
        string cellId_ct20_donvi = "S_57";
        string cellId_ct20_daily = "AC_57";
        string cellId_E13 = "E_13";
        string cellId_E19 = "E_19";
        string cellId_E25 = "E_25";
        /// <summary>
        /// Each CellId_ property calls ArrayCellId anew on every read and returns a fresh pair, so
        /// callers index it as [1] for row and [0] for column.
        /// </summary>
        int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_O30);
            }
        }

        int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_P30);
            }
        }

        int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_Q30);
            }
        }
        /// <summary>
        /// X_30 receives the code text that goes with whichever row-30 checkbox AutoBindData_0
        /// ticks.
        /// </summary>
        int[] CellId_X30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_30");
            }
        }
        /// <summary>
        /// AF_2 is checked by ValidateSheet as a required field.
        /// </summary>
        int[] CellId_AF2
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AF_2");
            }
        }
        int[] CellId_ct20_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct20_donvi);
            }
        }

        int[] CellId_ct20_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct20_daily);
            }
        }

        /// <summary>
        /// Targets of the eight formulas set in CellChange_0; ct36 through ct47 map to AV75, AV77,
        /// AV78, AV80, AV81, AV82, AV85 and AV86, the same rows that ValidateSheet compares against
        /// column BG.
        /// </summary>
        int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_75");
            }
        }
        int[] CellId_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_77");
            }
        }
        int[] CellId_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_78");
            }
        }
        int[] CellId_ct41
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_80");
            }
        }
        int[] CellId_ct42
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_81");
            }
        }
        int[] CellId_ct43
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_82");
            }
        }
        int[] CellId_ct46
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_85");
            }
        }
        int[] CellId_ct47
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_86");
            }
        }
        /// <summary>
        /// O_61 shows the currency name, and BG_61 on the same row holds the code that drives
        /// formatting, rounding and tolerance choices.
        /// </summary>
        int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("O_61");
            }
        }
        int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_61");
            }
        }
        int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_E13);
            }
        }

        int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_E19);
            }
        }

        int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_E25);
            }
        }

        int[] CellId_E32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_32");
            }
        }
        int[] CellId_E33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_33");
            }
        }
        /// <summary>
        /// Runs when the sheet is bound. It sets the row-30 choice, the row-57 default, and the
        /// currency cells, then reformats the amount cells for that currency.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView _sheetView_0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo _SheetInfo_0 = ToKhaiInfo.SheetInfos[0];

                // A null value leaves the row-30 cells as they are, and so does any value other
                // than "1", "2" or "3".
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Each case ticks one row-30 checkbox and writes its own code text into X_30,
                    // so the checkbox and X_30 change together. For example, "2" ticks Q_30 and
                    // writes "3803".
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            _sheetView_0.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            _sheetView_0.Cells[CellId_X30[1], CellId_X30[0]].Text = "3754";
                            break;
                        case "2":
                            _sheetView_0.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            _sheetView_0.Cells[CellId_X30[1], CellId_X30[0]].Text = "3803";
                            break;
                        case "3":
                            _sheetView_0.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            _sheetView_0.Cells[CellId_X30[1], CellId_X30[0]].Text = "3953";
                            break;
                    }
                }
                // If the agent tax ID is missing, both the unit and agent checkboxes at row 57 go
                // through ChangeValueCell. The tax ID must be present to take the agent branch.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(_sheetView_0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true);
                    GeneralFunctions.ChangeValueCell(_sheetView_0, CellId_ct20_daily[1], CellId_ct20_daily[0], true);
                }
                else
                {
                    // When the sheet was filled from a saved data file, the loaded checkbox value
                    // is kept. Otherwise the agent box is ticked by default.
                    if (!_SheetInfo_0.IsReadDataFile)
                        _sheetView_0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;

                }
                // The code goes in before changFormatCell runs, because that call reads the code
                // back from this same cell.
                _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                _sheetView_0.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                // The currency name is locked so the user cannot edit it directly.
                _sheetView_0.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                // These are the amount cells whose display format follows the currency. The list
                // uses "###" as the separator and must match the list in CellChange_0.
                string listCellId = "AV_69###AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_77###AV_78###AV_80###AV_81###AV_82###AV_85###AV_86";
                String maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(_sheetView_0, listCellId, maThongTin);


                if (PeriodInfo.LoaiToKhai == "B")
                {
                    _sheetView_0.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs last, after every cell edit above, so GeneralFunctions sees the finished
                // sheet 0 together with its sheet info.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (System.Exception ex)
            {
                // The error is logged under this method's name and then thrown again, so the
                // caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are one-based, which is why each test adds 1 to the zero-based pair from
        /// ArrayCellId. Nothing happens unless sheet 0 is active, but SaveAllCellTypeOfSheet runs
        /// either way.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetSelected = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo _SheetInfo_0 = ToKhaiInfo.SheetInfos[0];

                if (sheetSelected == 0)
                {
                    SheetView _sheetView_0 = winFpSpread.Sheets[0];
                    // By default the rate formulas round to 2 decimals. For example, AV75 =
                    // 1234.567 and AV76 = 10 give ROUND(123.4567, 2) = 123.46 in AV77. The IF
                    // formulas never let a result drop below 0: AV69 = 100 with AV70..AV74 summing
                    // to 120 gives 0 in AV75, not -20.
                    string accRefer36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                    string accRefer38 = "ROUND(AV75*AV76/100,2)";
                    string accRefer39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                    string accRefer41 = "ROUND(AV78*AV79/100,2)";
                    // AV81 uses a fixed 1.5 percent rate instead of a rate cell. For example, AV80
                    // = 1000 gives 15.00.
                    string accRefer42 = "ROUND(AV80*1.5/100,2)";
                    string accRefer43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                    string accRefer46 = "ROUND(AV82*AV83/100,2)";
                    string accRefer47 = "ROUND(AV82*AV84/100,2)";
                    // A currency change reformats the amount cells and resets all eight formulas
                    // at once. The VND check here switches the rate formulas to 0-decimal rounding.
                    if (this.CellId_LoaiTien[1] + 1 == iRow && this.CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string listCellId = "AV_69###AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_77###AV_78###AV_80###AV_81###AV_82###AV_85###AV_86";
                        String maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(_sheetView_0, listCellId, maThongTin);

                        // The code is compared with the exact text "VND", so any other code,
                        // including an empty one, keeps 2-decimal rounding.
                        if (maThongTin == "VND")
                        {
                            accRefer36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                            accRefer38 = "ROUND(AV75*AV76/100,0)";
                            accRefer39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                            accRefer41 = "ROUND(AV78*AV79/100,0)";
                            accRefer42 = "ROUND(AV80*1.5/100,0)";
                            accRefer43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                            accRefer46 = "ROUND(AV82*AV83/100,0)";
                            accRefer47 = "ROUND(AV82*AV84/100,0)";
                        }
                        // All eight targets are rewritten here, so after a currency change every
                        // rate formula uses the same precision.
                        _sheetView_0.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = accRefer36;
                        _sheetView_0.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = accRefer38;
                        _sheetView_0.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = accRefer39;
                        _sheetView_0.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = accRefer41;
                        _sheetView_0.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = accRefer42;
                        _sheetView_0.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = accRefer43;
                        _sheetView_0.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = accRefer46;
                        _sheetView_0.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = accRefer47;
                    }
                    // Editing any AV row from 69 to 74 reapplies the AV75 formula. Each block
                    // below works the same way: its row range covers the inputs its target depends
                    // on, directly or through an earlier formula, and each re-reads the currency
                    // code so the precision stays correct.
                    if (iRow >= 69 && iRow <= 74 && this.CellId_ct36[0] + 1 == iCol)
                    {
                        String maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer36 = "IF(AV69-AV70-AV71-AV72-AV73-AV74>0,AV69-AV70-AV71-AV72-AV73-AV74,0)";
                        }
                        _sheetView_0.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = accRefer36;
                    }
                    // AV77 depends on AV75 and AV76, so rows 69 to 76 trigger it. In VND, the
                    // example above gives 123 instead of 123.46.
                    if (iRow >= 69 && iRow <= 76 && this.CellId_ct38[0] + 1 == iCol)
                    {
                        string maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer38 = "ROUND(AV75*AV76/100,0)";
                        }
                        _sheetView_0.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = accRefer38;
                    }
                    // AV78 depends on AV75 and AV77, so the range reaches row 77.
                    if (iRow >= 69 && iRow <= 77 && this.CellId_ct39[0] + 1 == iCol)
                    {
                        string maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer39 = "IF(AV75-AV77>0,AV75-AV77,0)";
                        }
                        _sheetView_0.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = accRefer39;
                    }
                    // AV80 is AV78 times the rate in AV79, so rows up to 79 reapply it.
                    if (iRow >= 69 && iRow <= 79 && this.CellId_ct41[0] + 1 == iCol)
                    {
                        String maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer41 = "ROUND(AV78*AV79/100,0)";
                        }
                        _sheetView_0.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = accRefer41;
                    }
                    // AV81 depends only on AV80 and the fixed 1.5 rate, so rows up to 80 reapply
                    // it.
                    if (iRow >= 69 && iRow <= 80 && this.CellId_ct42[0] + 1 == iCol)
                    {
                        string maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer42 = "ROUND(AV80*1.5/100,0)";
                        }
                        _sheetView_0.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = accRefer42;
                    }
                    // AV82 is AV80 minus AV81, floored at 0, so rows up to 81 reapply it.
                    if (iRow >= 69 && iRow <= 81 && this.CellId_ct43[0] + 1 == iCol)
                    {
                        string maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer43 = "IF(AV80-AV81>0,AV80-AV81,0)";
                        }
                        _sheetView_0.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = accRefer43;
                    }
                    // AV85 uses AV82 and AV83, so rows 69 to 83 reapply it.
                    if (iRow >= 69 && iRow <= 83 && this.CellId_ct46[0] + 1 == iCol)
                    {
                        string maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer46 = "ROUND(AV82*AV83/100,0)";
                        }
                        _sheetView_0.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = accRefer46;

                    }
                    // && binds tighter than ||, so this means rows 69 to 82, or row 84, in the AV
                    // column. Row 83 is left out because AV86 reads AV82 and AV84 and not AV83.
                    if ((iRow >= 69 && iRow <= 82 || iRow == 84) && this.CellId_ct47[0] + 1 == iCol)
                    {
                        string maThongTin = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maThongTin == "VND")
                        {
                            accRefer47 = "ROUND(AV82*AV84/100,0)";
                        }
                        _sheetView_0.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = accRefer47;
                    }
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the unit and agent checkboxes at row 57 mutually exclusive. Ticking one clears the
        /// other. Unticking one leaves the other unchanged. The row and column here are zero-based,
        /// unlike CellChange_0.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView _sheetView_0 = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean on a null cell value yields false, so an empty
                        // checkbox counts as unticked.
                        bool ct20_daily = System.Convert.ToBoolean(_sheetView_0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (ct20_daily)
                            _sheetView_0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        // Returning here stops the second branch from running for the same click.
                        return;
                    }
                    else
                        if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                        {
                            bool ct20_donvi = System.Convert.ToBoolean(_sheetView_0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                            if (ct20_donvi)
                                _sheetView_0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                            return;
                        }
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs ValidateSheet on sheet 0, then returns false if tab 0 or tab 1 is pink. Otherwise
        /// it colours tabs from levelWarning and returns true. The result depends only on the
        /// colours present before that loop.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // With no info for sheet 0, validation is skipped and tab 0 keeps whatever colour
                // it already had.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    ValidateSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                // Mau sac sheet error
                int key, value;
                // levelWarning maps a tab index to a level. Level 2 makes the tab pink. Level 1
                // turns it yellow only when it is currently white, so pink is never lowered to
                // yellow. Any other level resets it to white.
                foreach (KeyValuePair<int, int> keyValue in levelWarning)
                {
                    key = keyValue.Key;
                    value = keyValue.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (value != 1 && value != 2)
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Clears earlier marks on each checked cell and marks it pink again if it still fails. The
        /// outcome is summed up in the colour of tab 0. Checks are not cut short, so one pass marks
        /// every failing cell.
        /// </summary>
        public void ValidateSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView _sheetView_0 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo _SheetInfo_0 = ToKhaiInfo.SheetInfos[0];

                int _warningLevel = 0;
                // Message texts come from cells E13, E19, E25, E32 and E33 of this same sheet via
                // GetMessage, so moving those cells changes the messages shown.
                string mustBeFill = HTKKFile.GetMessage(_sheetView_0, CellId_E19);
                string dataNotValid = HTKKFile.GetMessage(_sheetView_0, CellId_E25);
                string invalidTax = HTKKFile.GetMessage(_sheetView_0, CellId_E32);
                string invalidTax2 = HTKKFile.GetMessage(_sheetView_0, CellId_E33);
                string taxCodeDRALAVOInvalid = HTKKFile.GetMessage(_sheetView_0, CellId_E13);

                bool ct20_00 = System.Convert.ToBoolean(_sheetView_0.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool ct20_daily = System.Convert.ToBoolean(_sheetView_0.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                // With an agent tax ID present, exactly one row-57 box must be ticked. Both ticked
                // is flagged with the data-not-valid message, and neither ticked with the
                // must-be-filled message.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ct20_00 && ct20_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellId_ct20_daily[1], CellId_ct20_daily[0], dataNotValid);
                        HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], dataNotValid);
                        _warningLevel = 2;
                    }
                    else
                        if (!ct20_00 && !ct20_daily)
                        {
                            HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellId_ct20_daily[1], CellId_ct20_daily[0], mustBeFill);
                            HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellId_ct20_donvi[1], CellId_ct20_donvi[0], mustBeFill);
                            _warningLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(_sheetView_0, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                            HTKKFile.RemoveValidate(_sheetView_0, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                        }
                }
                else
                {
                    // With no agent tax ID, row 57 is not checked at all, and any earlier marks
                    // are cleared.
                    HTKKFile.RemoveValidate(_sheetView_0, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(_sheetView_0, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }

                int[] CellId_txtMST =  GeneralFunctions.ArrayCellId("V_49");
                string MST = _sheetView_0.Cells[CellId_txtMST[1], CellId_txtMST[0]].Text;
                // The old mark is cleared before the check, so fixing the value removes the pink
                // mark. An empty V_49 passes, and only a non-empty value must pass CheckMaSoThue.
                HTKKFile.RemoveValidate(_sheetView_0, CellId_txtMST[1], CellId_txtMST[0]);
                if (!String.IsNullOrEmpty(MST))
                {
                    if (!ValidateBase.CheckMaSoThue(MST))
                    {
                        HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellId_txtMST[1], CellId_txtMST[0], taxCodeDRALAVOInvalid);
                        _warningLevel = 2;
                    }
                }

                // AF_2 is required, and an empty value marks it pink.
                string phuongPhapTinh = _sheetView_0.Cells[CellId_AF2[1], CellId_AF2[0]].Text;
                HTKKFile.RemoveValidate(_sheetView_0, CellId_AF2[1], CellId_AF2[0]);
                if (String.IsNullOrEmpty(phuongPhapTinh))
                {
                    HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellId_AF2[1], CellId_AF2[0], mustBeFill);
                    _warningLevel = 2;
                }
                string maLoaiTien = _sheetView_0.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                // These rows hold the formula results. Each AV value is compared with the BG value
                // on the same row.
                int[] arrCellIdCanKT = new int[] { 75,77,78,80,81,82,85,86 };
                for (int j = 0; j < arrCellIdCanKT.Length; j++)
                {
                    int[] CellIdKT = GeneralFunctions.ArrayCellId("AV_" + arrCellIdCanKT[j]);
                    int[] CellDataKT = GeneralFunctions.ArrayCellId("BG_" + arrCellIdCanKT[j]);

                    // ConvertToDouble reads both cells. The comparison below uses absolute values,
                    // so the sign is ignored.
                    double ctDauVao = ConvertHelpers.ConvertToDouble(_sheetView_0.Cells[CellDataKT[1], CellDataKT[0]].Value);
                    double ctChiTieu = ConvertHelpers.ConvertToDouble(_sheetView_0.Cells[CellIdKT[1], CellIdKT[0]].Value);

                    double sochenhlechKT = 0;
                    HTKKFile.RemoveValidateBackGround(_sheetView_0, CellIdKT[1], CellIdKT[0]);
                    if (maLoaiTien != "VND")
                    {
                        // The tolerance is 0.1 percent of |BG|, capped at 5 for non-VND codes and
                        // at 100000 for VND. For example, BG = 10000 (non-VND) gives min(10, 5) =
                        // 5. BG = 1,000,000 VND gives 1000, and BG = 200,000,000 VND gives 100000.
                        sochenhlechKT = Math.Abs(ctDauVao) * 0.001 < 5 ? Math.Abs(ctDauVao) * 0.001 : 5;
                    }
                    else
                    {
                        sochenhlechKT = Math.Abs(ctDauVao) * 0.001 < 100000 ? Math.Abs(ctDauVao) * 0.001 : 100000;
                    }
                    // |AV| must lie within |BG| ± tolerance. For example, BG = 1,000,000 VND
                    // accepts |AV| from 999,000 to 1,001,000. When BG is 0 the tolerance is 0, so
                    // |AV| must also be 0.
                    if (Math.Abs(ctChiTieu) > Math.Abs(ctDauVao) + sochenhlechKT || Math.Abs(ctChiTieu) < Math.Abs(ctDauVao) - sochenhlechKT)
                    {
                        if (maLoaiTien != "VND")
                        {
                            // The message depends on currency: E32 text for non-VND codes and E33
                            // text for VND.
                            HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellIdKT[1], CellIdKT[0], invalidTax);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellIdKT[1], CellIdKT[0], invalidTax2);
                        }
                        _warningLevel = 2;
                    }
                }
                // Cells AN_65 to AN_68 are each required. Each is cleared first, then marked pink
                // if empty.
                int[] soDienThoai = new int[] { 65, 66, 67, 68 };
                for (int index = 0; index < soDienThoai.Length; index++)
                {
                    int[] CellIdsoDienThoai = GeneralFunctions.ArrayCellId("AN_" + soDienThoai[index]);
                    HTKKFile.RemoveValidate(_sheetView_0, CellIdsoDienThoai[1], CellIdsoDienThoai[0]);
                    string ctLoaisoDienThoai = _sheetView_0.Cells[CellIdsoDienThoai[1], CellIdsoDienThoai[0]].Text;
                    if (String.IsNullOrEmpty(ctLoaisoDienThoai))
                    {
                        HTKKFile.SetNodeBackGroundPink(_sheetView_0, CellIdsoDienThoai[1], CellIdsoDienThoai[0], mustBeFill);
                        _warningLevel = 2;
                    }
                }
                // Only 0 and 2 are ever assigned to _warningLevel here, so tab 0 ends up pink or
                // white. isValidDuLieuTK reads this colour right afterward.
                if (_warningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (_warningLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
