/*
 * Drives sheet 0 of a FarPoint spreadsheet form. It fills initial cell state, rewrites calculation
 * formulas when cells change, keeps two tick boxes mutually exclusive, and validates entries by
 * colouring cells and the sheet tab. Every cell is addressed through a string id such as "AV_77",
 * which GeneralFunctions.ArrayCellId turns into an array read as [column, row]; the CellId_
 * properties at the bottom wrap those ids. AutoBindData_0 prepares the sheet, CellChange_0 and
 * ButtonClick_0 react to edits and clicks, and isValidDuLieuTK runs Validate_0, which leaves its
 * result as the colour of tab 0. Each public method logs any exception with HTKKFile.Log and then
 * throws it again.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using DataTable = System.Data.DataTable;
using Assembly = System.Reflection.Assembly;
using FileInfo = System.IO.FileInfo;
using DateTime = System.DateTime;
using System.Data;
using Exception = System.Exception;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no state besides constant cell-id strings; all form data lives in the spreadsheet
    /// cells passed in on each call.
    /// </summary>
    public class DeclarationFormTT80
    {
        /// <summary>
        /// Prepares sheet 0. It ticks one of six option cells chosen from
        /// PeriodInfo.TieuMucHachToanVal and sets the row 57 tick pair from whether agent details
        /// exist. It then formats the amount cells for the currency code and locks the
        /// currency-type cell for declarations of type "B". The last step passes the sheet and
        /// SheetInfos[0] to SaveAllCellTypeOfSheet.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView workSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet_info = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Values "1" to "3" tick a cell in row 30, and "4" to "6" tick the same column
                    // in row 35 (O for 1/4, Q for 2/5, P for 3/6). Each case writes the same text
                    // into both Y30 and Z30. For example, "6" ticks P35 and writes "3954" into Y30
                    // and Z30. A null value or any other value leaves all these cells untouched.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            workSheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            workSheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3753";
                            workSheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3753";
                            break;
                        case "3":
                            workSheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            workSheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3954";
                            workSheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3954";
                            break;
                        case "2":
                            workSheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            workSheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3804";
                            workSheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3804";
                            break;
                        case "4":
                            workSheet.Cells[CellId_O35[1], CellId_O35[0]].Value = true;
                            workSheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3753";
                            workSheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3753";
                            break;
                        case "6":
                            workSheet.Cells[CellId_P35[1], CellId_P35[0]].Value = true;
                            workSheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3954";
                            workSheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3954";
                            break;
                        case "5":
                            workSheet.Cells[CellId_Q35[1], CellId_Q35[0]].Value = true;
                            workSheet.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3804";
                            workSheet.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3804";
                            break;
                    }
                }
                // If either the agent name or the agent tax code is empty, both S57 and AC57 are
                // passed to GeneralFunctions.ChangeValueCell with an empty string argument.
                if (string.IsNullOrEmpty(TTinChung.tenDLyThue)
                    || string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(workSheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(workSheet, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // When the sheet was filled from a data file, its stored tick state is kept.
                    // AC57 is ticked here only when IsReadDataFile is false.
                    if (!sheet_info.IsReadDataFile)
                        workSheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }

                // These are the amount cells whose display format follows the currency code in
                // BG61. The same list is used in CellChange_0.
                string list_idcell = "AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_76###AV_77###AV_79###AV_80###AV_82###AV_85###AV_86###AV_89###AV_90###AV_91";
                list_idcell += "###AV_92###AV_93###AV_94###AV_96###AV_99###AV_100";
                // BG61 holds the currency code as text. changFormatCell receives it together with
                // the cell ids joined by "###".
                string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                GeneralFunctions.changFormatCell(workSheet, list_idcell, MaLoaiTien);

                // Only declarations of type "B" get Locked set on O61; other types leave its lock
                // state as it was.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    workSheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Responds to an edit by rewriting the formulas of the derived amount cells in column AV
        /// of sheet 0. iRow and iCol are compared as one-based numbers, which is why each check
        /// adds 1 to the zero-based indexes from ArrayCellId. By default the formulas round to 2
        /// decimals; when BG61 reads "VND", the rounding formulas use 0 decimals.
        /// SaveAllCellTypeOfSheet runs for sheet 0 even when another sheet is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetindex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (activeSheetindex == 0)
                {
                    SheetView workSheet = winFpSpread.Sheets[0];
                    #region thay đổi công thức Làm tròn theo VND
                    // The defaults round products to 2 decimals, while ct40, ct43 and ct54 floor a
                    // difference at zero instead of rounding. Example: AV77=1234.5 and AV78=10
                    // give 123.45 in AV79 with these defaults, and 123 with the VND variant.
                    string formula_ct40 = "IF(AV70-AV71-AV72-AV73-AV74-AV75-AV76 >0,AV70-AV71-AV72-AV73-AV74-AV75-AV76,0)";
                    string formula_ct42 = "ROUND(AV77*AV78/100,2)";
                    string formula_ct43 = "IF(AV77-AV79>0,AV77-AV79,0)";
                    string formula_ct45 = "ROUND(AV80*AV81/100,2)";
                    string formula_ct48 = "ROUND(AV82*AV83/100,2)";
                    string formula_ct49 = "ROUND(AV82*AV84/100,2)";
                    string formula_ct54 = "IF(AV89-AV92-AV93>0,AV89-AV92-AV93,0)";
                    string formula_ct56 = "ROUND(AV94*AV95/100,2)";
                    string formula_ct59 = "ROUND(AV96*AV97/100,2)";
                    string formula_ct60 = "ROUND(AV96*AV98/100,2)";
                    // An edit to the currency-type cell O61 reformats the amount cells and
                    // rewrites all ten formulas at once, so every rounding rule follows a currency
                    // switch in one step.
                    if (CellId_LoaiTien[1] + 1 == iRow
                        && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string list_idcell = "AV_70###AV_71###AV_72###AV_73###AV_74###AV_75###AV_76###AV_77###AV_79###AV_80###AV_82###AV_85###AV_86###AV_89###AV_90###AV_91";
                        list_idcell += "###AV_92###AV_93###AV_94###AV_96###AV_99###AV_100";
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        GeneralFunctions.changFormatCell(workSheet, list_idcell, MaLoaiTien);
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct40 = "IF(AV70-AV71-AV72-AV73-AV74-AV75-AV76 >0,AV70-AV71-AV72-AV73-AV74-AV75-AV76,0)";
                            formula_ct42 = "ROUND(AV77*AV78/100,0)";
                            formula_ct43 = "IF(AV77-AV79>0,AV77-AV79,0)";
                            formula_ct45 = "ROUND(AV80*AV81/100,0)";
                            formula_ct48 = "ROUND(AV82*AV83/100,0)";
                            formula_ct49 = "ROUND(AV82*AV84/100,0)";
                            formula_ct54 = "IF(AV89-AV92-AV93>0,AV89-AV92-AV93,0)";
                            formula_ct56 = "ROUND(AV94*AV95/100,0)";
                            formula_ct59 = "ROUND(AV96*AV97/100,0)";
                            formula_ct60 = "ROUND(AV96*AV98/100,0)";
                        }
                        workSheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = formula_ct40;
                        workSheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = formula_ct42;
                        workSheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = formula_ct43;
                        workSheet.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = formula_ct45;
                        workSheet.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = formula_ct48;
                        workSheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = formula_ct49;
                        workSheet.Cells[CellId_ct54[1], CellId_ct54[0]].Formula = formula_ct54;
                        workSheet.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = formula_ct56;
                        workSheet.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = formula_ct59;
                        workSheet.Cells[CellId_ct60[1], CellId_ct60[0]].Formula = formula_ct60;
                    }

                    // Each remaining block rewrites one formula when the edited cell is in column
                    // AV and inside a fixed row range for that formula. The ranges overlap, so one
                    // edit can rewrite several formulas. Editing AV78 (iRow 78) matches the ct42,
                    // ct43, ct45, ct48 and ct49 blocks, but not ct40 or any block in the rows 89
                    // to 98 group.
                    if (iRow >= 70 
                        && iRow <= 76 
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct40 = "IF(AV70-AV71-AV72-AV73-AV74-AV75-AV76 >0,AV70-AV71-AV72-AV73-AV74-AV75-AV76,0)";
                        }
                        workSheet.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = formula_ct40;
                    }

                    if (iRow >= 70 
                        && iRow <= 78
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct42 = "ROUND(AV77*AV78/100,0)";
                        }
                        workSheet.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = formula_ct42;
                    }

                    if (iRow >= 70 
                        && iRow <= 79
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct43 = "IF(AV77-AV79>0,AV77-AV79,0)";
                        }
                        workSheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = formula_ct43;
                    }

                    if (iRow >= 70 
                        && iRow <= 81
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct45 = "ROUND(AV80*AV81/100,0)";
                        }
                        workSheet.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = formula_ct45;
                    }

                    if (iRow >= 70 
                        && iRow <= 83
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct48 = "ROUND(AV82*AV83/100,0)";
                        }
                        workSheet.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = formula_ct48;
                    }

                    // Inside the parentheses && binds tighter than ||, so the group reads "rows 70
                    // to 82, or row 84" before the column test is applied.
                    if ((iRow >= 70 
                        && iRow <= 82 || iRow == 84)
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct49 = "ROUND(AV82*AV84/100,0)";
                        }
                        workSheet.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = formula_ct49;
                    }

                    // The second group reacts to row 89 and to rows from 92 on. Edits to AV rows
                    // 85 to 88, 90 and 91 match no block at all.
                    if ((iRow >= 92 
                        && iRow <= 93 || iRow == 89 )
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct54 = "IF(AV89-AV92-AV93>0,AV89-AV92-AV93,0)";
                        }
                        workSheet.Cells[CellId_ct54[1], CellId_ct54[0]].Formula = formula_ct54;
                    }

                    if ((iRow >= 92 
                        && iRow <= 95 || iRow == 89 )
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct56 = "ROUND(AV94*AV95/100,0)";
                        }
                        workSheet.Cells[CellId_ct56[1], CellId_ct56[0]].Formula = formula_ct56;
                    }

                    if ((iRow >= 92 
                        && iRow <= 97 || iRow == 89)
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct59 = "ROUND(AV96*AV97/100,0)";
                        }
                        workSheet.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = formula_ct59;
                    }

                    // Row 97 is outside this range, so editing AV97 rewrites ct59 but not ct60;
                    // row 98 is added explicitly.
                    if ((iRow >= 92 
                        && iRow <= 96 || (iRow == 89 || iRow == 98) )
                        && CellId_ct40[0] + 1 == iCol)
                    {
                        string MaLoaiTien = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text.ToString();
                        if (MaLoaiTien == "VND")
                        {
                            formula_ct60 = "ROUND(AV96*AV98/100,0)";
                        }
                        workSheet.Cells[CellId_ct60[1], CellId_ct60[0]].Formula = formula_ct60;
                    }

                    #endregion
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the S57 and AC57 tick boxes mutually exclusive on sheet 0: when a click leaves one
        /// of them ticked, the other is cleared. Unticking a box changes nothing else, so both can
        /// end up unticked. Validate_0 flags that state when an agent tax code exists.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView workSheet = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] 
                        && idxCol == CellId_ct20_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty cell
                        // never clears the other box.
                        bool tick_donvi = Convert.ToBoolean(workSheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (tick_donvi) workSheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct20_donvi[1] 
                        && idxCol == CellId_ct20_donvi[0])
                    {
                        bool tick_daily = Convert.ToBoolean(workSheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (tick_daily) workSheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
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
        /// Returns false when tab 0 or tab 1 is pink after Validate_0; otherwise it applies the
        /// per-tab levels from levelWarning and returns true. The dictionary is applied after the
        /// pink check, so a level 2 entry turns its tab pink without changing this call's result.
        /// TabStrip[1] is read, so the spread needs at least two sheets.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // When SheetInfos[0] is null, Validate_0 is skipped and tab 0 keeps whatever
                // colour it already had.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                if (winFpSpread.TabStrip[0].BackColor == Color.Pink
                    || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                foreach (KeyValuePair<int, int> warning in levelWarning)
                {
                    int IdxSheet = warning.Key;
                    int levelServerity = warning.Value;
                    // Level 2 forces pink. Level 1 turns a tab yellow only if it is currently
                    // white. Any other level resets the tab to white.
                    if (levelServerity == 2
                        && winFpSpread.TabStrip[IdxSheet].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[IdxSheet].BackColor = System.Drawing.Color.Pink;
                    else if (levelServerity == 1
                        && winFpSpread.TabStrip[IdxSheet].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[IdxSheet].BackColor = System.Drawing.Color.Yellow;
                    else if (levelServerity != 1 && levelServerity != 2)
                        winFpSpread.TabStrip[IdxSheet].BackColor = System.Drawing.Color.White;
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
        /// Checks sheet 0 and marks each failing cell pink with a message. Before each check it
        /// clears the cell's earlier mark, so a corrected entry loses its highlight. tk_isValid
        /// records any error and decides the colour of tab 0 at the end, which isValidDuLieuTK then
        /// reads.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView workSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet_info = ToKhaiInfo.SheetInfos[0];
                int tk_isValid = 0; // 0: không có lỗi, 1: có cảnh báo, 2: có lỗi
                // The message texts come from cells in column E of the same sheet through
                // HTKKFile.GetMessage, so changing a message means editing that cell rather than
                // this code.
                string notice_Null = HTKKFile.GetMessage(workSheet, CellId_E19);
                string notice_MST = HTKKFile.GetMessage(workSheet, CellId_E25);
                string notice_MST_NNT = HTKKFile.GetMessage(workSheet, CellId_E31);
                string notice_KetQua_NgoaiTe = HTKKFile.GetMessage(workSheet, CellId_E32);
                string notice_KetQua_NoiTe = HTKKFile.GetMessage(workSheet, CellId_E33);
                string notice_Doimatrang = HTKKFile.GetMessage(workSheet, CellId_E13);

                #region Validate tick đơn vị/đại lý
                bool tick_donvi = Convert.ToBoolean(workSheet.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool tick_daily = Convert.ToBoolean(workSheet.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                // The tick pair is checked only when an agent tax code is present, and exactly one
                // of S57 and AC57 must then be ticked. Both ticked uses the E25 message; neither
                // ticked uses the E19 message. Without an agent code, both cells are just cleared
                // of marks.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (tick_donvi && tick_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(workSheet, CellId_ct20_daily[1], CellId_ct20_daily[0], notice_MST, 0);
                        HTKKFile.SetNodeBackGroundPink(workSheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], notice_MST, 0);
                        tk_isValid = 2;
                    }
                    else if (!tick_donvi && !tick_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(workSheet, CellId_ct20_daily[1], CellId_ct20_daily[0], notice_Null, 0);
                        HTKKFile.SetNodeBackGroundPink(workSheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0], notice_Null, 0);
                        tk_isValid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(workSheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                        HTKKFile.RemoveValidate(workSheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(workSheet, CellId_ct20_daily[1], CellId_ct20_daily[0]);
                    HTKKFile.RemoveValidate(workSheet, CellId_ct20_donvi[1], CellId_ct20_donvi[0]);
                }
                #endregion

                #region validate định dạng MST
                // V49 holds a tax number. An empty cell passes; a non-empty one must pass
                // ValidateBase.CheckMaSoThue, or it is marked with the E13 message. The mark is
                // removed first so an old error does not linger.
                int[] cell_maSoThueNNT = GeneralFunctions.ArrayCellId("V_49");
                string value_Cell_maSoThueNNT = workSheet.Cells[cell_maSoThueNNT[1], cell_maSoThueNNT[0]].Text;
                HTKKFile.RemoveValidate(workSheet, cell_maSoThueNNT[1], cell_maSoThueNNT[0]);
                if (!string.IsNullOrEmpty(value_Cell_maSoThueNNT))
                {
                    if (!ValidateBase.CheckMaSoThue(value_Cell_maSoThueNNT))
                    {
                        HTKKFile.SetNodeBackGroundPink(workSheet, cell_maSoThueNNT[1], cell_maSoThueNNT[0], notice_Doimatrang, 0);
                        tk_isValid = 2;
                    }
                }
                #endregion

                #region validate sau khi chuyển đổi
                // Each listed AV cell is compared with the BG cell in the same row, with a
                // tolerance of 0.1% of |BG|. The cap is 5 for non-VND currencies and 100000 for
                // VND. Example: BG=10000 in a foreign currency gives 10, capped to 5, so AV must
                // lie between 9995 and 10005. BG=2000000 in VND gives 2000, so AV must lie between
                // 1998000 and 2002000.
                string tienteVND = workSheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // These are the same ten rows whose AV cells receive formulas in CellChange_0.
                int[] arrAV = {77,79,80,82,85,86,94,96,99,100};
                for (int i = 0; i < arrAV.Length; i++)
                {
                    int[] cellIDAV = GeneralFunctions.ArrayCellId("AV_" + arrAV[i]);
                    int[] cellIDBG = GeneralFunctions.ArrayCellId("BG_" + arrAV[i]);
                    double BG = ConvertHelpers.ConvertToDouble(workSheet.Cells[cellIDBG[1], cellIDBG[0]].Value);
                    double AV = ConvertHelpers.ConvertToDouble(workSheet.Cells[cellIDAV[1], cellIDAV[0]].Value);
                    double AV_sohuhao = 0;
                    // The background mark is cleared for every listed row before the comparison,
                    // so a row that now matches loses its earlier pink.
                    HTKKFile.RemoveValidateBackGround(workSheet, cellIDAV[1], cellIDAV[0]);
                    if (tienteVND != "VND")
                    {
                        AV_sohuhao = Math.Abs(BG) * 0.001 < 5 ? Math.Abs(BG) * 0.001 : 5;
                    }
                    else
                    {
                        AV_sohuhao = Math.Abs(BG) * 0.001 < 100000 ? Math.Abs(BG) * 0.001 : 100000;
                    }
                    // Only magnitudes are compared, so AV=-10000 against BG=10000 passes.
                    if (Math.Abs(AV) > Math.Abs(BG) + AV_sohuhao || Math.Abs(AV) < Math.Abs(BG) - AV_sohuhao)
                    {
                        if (tienteVND != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(workSheet, cellIDAV[1], cellIDAV[0], notice_KetQua_NgoaiTe, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(workSheet, cellIDAV[1], cellIDAV[0], notice_KetQua_NoiTe, 0);
                        }
                        tk_isValid = 2;
                    }
                }

                // AN66 to AN69 are required; empty text marks the cell with the E19 message and
                // counts as an error.
                int[] arrAN = { 66, 67, 68, 69 };
                for (int i = 0; i < arrAN.Length; i++)
                {
                    int[] cellIDAN = GeneralFunctions.ArrayCellId("AN_" + arrAN[i]);
                    HTKKFile.RemoveValidate(workSheet, cellIDAN[1], cellIDAN[0]);
                    string text = workSheet.Cells[cellIDAN[1], cellIDAN[0]].Text;
                    if (string.IsNullOrEmpty(text))
                    {
                        HTKKFile.SetNodeBackGroundPink(workSheet, cellIDAN[1], cellIDAN[0], notice_Null, 0);
                        tk_isValid = 2;
                    }
                }
                #endregion

                #region Set cảnh báo ra bên ngoài Sheet
                // The tab colour is this method's only result, and isValidDuLieuTK reads it to
                // decide its return value.
                if (tk_isValid == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (tk_isValid == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Id_Field
        /// <summary>
        /// Each id string names a cell as column letters, an underscore and a row number. The
        /// matching property parses it through ArrayCellId on every access and returns [0] as the
        /// column index and [1] as the row index, as the Cells[x[1], x[0]] calls show.
        /// </summary>
        string cellId_O30 = "O_30";
        int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_O30);
            }
        }

        string cellId_P30 = "P_30";
        int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_P30);
            }
        }

        string cellId_Q30 = "Q_30";
        int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q30);
            }
        }

        /// <summary>
        /// O35, P35 and Q35 are the row 35 cells ticked for period values "4", "6" and "5".
        /// </summary>
        string cellId_O35 = "O_35";
        int[] CellId_O35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_O35);
            }
        }

        string cellId_P35 = "P_35";
        int[] CellId_P35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_P35);
            }
        }

        string cellId_Q35 = "Q_35";
        int[] CellId_Q35
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q35);
            }
        }

        /// <summary>
        /// Y30 and Z30 receive the same text in every case of the AutoBindData_0 switch.
        /// </summary>
        int[] CellId_Y30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Y_30");
            }
        }

        int[] CellId_Z30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Z_30");
            }
        }

        /// <summary>
        /// S57 and AC57 form the tick pair that ButtonClick_0 keeps exclusive and Validate_0
        /// checks.
        /// </summary>
        string cellId_ct20_donvi = "S_57";
        int[] CellId_ct20_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20_donvi);
            }
        }

        string cellId_ct20_daily = "AC_57";
        int[] CellId_ct20_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct20_daily);
            }
        }

        /// <summary>
        /// The ctNN properties name the result cells in column AV, each the target of the formula
        /// with the same suffix in CellChange_0. ct40 is AV77, whose formula reads AV70 to AV76.
        /// </summary>
        int[] CellId_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_77");
            }
        }

        int[] CellId_ct42
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_79");
            }
        }

        int[] CellId_ct43
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_80");
            }
        }

        int[] CellId_ct45
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_82");
            }
        }

        int[] CellId_ct48
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_85");
            }
        }

        int[] CellId_ct49
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_86");
            }
        }

        int[] CellId_ct54
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_94");
            }
        }

        int[] CellId_ct56
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_96");
            }
        }

        int[] CellId_ct59
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_99");
            }
        }

        int[] CellId_ct60
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_100");
            }
        }

        /// <summary>
        /// O61 is the currency-type cell. An edit to it triggers the full formula rewrite in
        /// CellChange_0, and it is locked for type "B" declarations.
        /// </summary>
        int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("O_61");
            }
        }

        /// <summary>
        /// BG61 holds the text compared with "VND". Any other text, including an empty cell, is
        /// handled as a non-VND currency in CellChange_0 and Validate_0.
        /// </summary>
        int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_61");
            }
        }
        #endregion

        //Notice
        string cellId_E13 = "E_13";
        /// <summary>
        /// E13 supplies the message for a V49 tax number that fails the format check.
        /// </summary>
        int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E13);
            }
        }

        string cellId_E19 = "E_19";
        /// <summary>
        /// E19 supplies the message for empty required cells and for a tick pair with neither box
        /// set.
        /// </summary>
        int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19);
            }
        }

        string cellId_E25 = "E_25";
        /// <summary>
        /// E25 supplies the message shown when both boxes of the tick pair are set.
        /// </summary>
        int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E25);
            }
        }

        string cellId_E28 = "E_28";
        int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E28);
            }
        }

        string cellId_E29 = "E_29";
        int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E29);
            }
        }

        string cellId_E31 = "E_31";
        int[] CellId_E31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E31);
            }
        }

        /// <summary>
        /// E32 and E33 supply the tolerance messages for non-VND and VND amounts respectively.
        /// </summary>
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

    }
}
