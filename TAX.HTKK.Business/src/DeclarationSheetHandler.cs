/*
 * Drives one declaration form shown in a FarPoint Spread control, working only on the grid cells
 * and the sheet tab colours and keeping no other state. Cell addresses such as "O_30" are turned
 * by GeneralFunctions.ArrayCellId into int arrays that the methods index as [1] for the row and
 * [0] for the column. AutoBindData_0 fills defaults on the first sheet from period and common
 * data. CellChange_0 copies values between two columns when listed rows change, and ButtonClick_0
 * keeps two option cells from both being ticked. isValidDuLieuTK runs Validate_0 and then
 * Validate_1, which colour the tabs, reads those colours to decide validity, and only then applies
 * the caller's warning levels.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using Entity = TAX.HTKK.Utilities.Entity;
using BhxhCore = TAX.HTKK.Utilities.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Drawing.Text;
using System.Reflection;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds the cell addresses for the declaration sheet and the event handlers that read and
    /// write them; every handler logs any exception under its own method name and rethrows it to
    /// the caller.
    /// </summary>
    public class DeclarationSheetHandler
    {
        private string cellId_O30 = "O_30";
        /// <summary>
        /// Re-parses the address string on every access, so the returned array reflects the current
        /// value of the backing string field.
        /// </summary>
        private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        private string cellId_P30 = "P_30";
        private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        private string cellId_Q30 = "Q_30";
        private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }
        private int[] CellId_X30 { get { return GeneralFunctions.ArrayCellId("X_30"); } }
        private int[] CellId_W30 { get { return GeneralFunctions.ArrayCellId("W_30"); } }
        private int[] CellId_Y30 { get { return GeneralFunctions.ArrayCellId("Y_30"); } }
        private int[] CellId_Z30 { get { return GeneralFunctions.ArrayCellId("Z_30"); } }
        private int[] CellId_AF2 { get { return GeneralFunctions.ArrayCellId("V_41"); } }
        /// <summary>
        /// Unlike the properties above, this array and the next are parsed once when the handler is
        /// constructed and then reused.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        /// <summary>
        /// Chỉ cho phép chọn một trong hai nhóm: đơn vị hoặc đại lý thuế
        /// </summary>
        private string cellId_ct20_donvi = "Q_54";
        private int[] CellId_ct20_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); } }
        private string cellId_ct20_daily = "Y_54";
        private int[] CellId_ct20_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); } }
        private int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId("AV_84"); } }
        private int[] CellId_ct39 { get { return GeneralFunctions.ArrayCellId("AV_86"); } }
        private int[] CellId_ct40 { get { return GeneralFunctions.ArrayCellId("AV_87"); } }
        private int[] CellId_ct42 { get { return GeneralFunctions.ArrayCellId("AV_89"); } }
        private int[] CellId_ct45 { get { return GeneralFunctions.ArrayCellId("AV_92"); } }
        private int[] CellId_ct46 { get { return GeneralFunctions.ArrayCellId("AV_93"); } }
        private int[] CellId_ct47 { get { return GeneralFunctions.ArrayCellId("AV_95"); } }
        private int[] CellId_ct50 { get { return GeneralFunctions.ArrayCellId("AV_100"); } }
        private int[] CellId_ct52 { get { return GeneralFunctions.ArrayCellId("AV_102"); } }
        private int[] CellId_ct55 { get { return GeneralFunctions.ArrayCellId("AV_105"); } }
        private int[] CellId_ct56 { get { return GeneralFunctions.ArrayCellId("AV_106"); } }
        private int[] CellId_ct57 { get { return GeneralFunctions.ArrayCellId("AV_107"); } }
        private int[] CellId_ct59 { get { return GeneralFunctions.ArrayCellId("AV_109"); } }
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_68"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_68"); } }
        private string cellId_E13 = "E_13";
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId(cellId_E13); } }
        private string cellId_E19 = "E_19";
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId(cellId_E19); } }
        private string cellId_E25 = "E_25";
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId(cellId_E25); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        private int[] CellId_E36 { get { return GeneralFunctions.ArrayCellId("E_36"); } }
        /// <summary>
        /// ColumnLettersToIndex gives a one-based column number, so one is subtracted to get the
        /// zero-based index that Cells expects.
        /// </summary>
        private int idxPL1_ColD { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("D") - 1; } }

        /// <summary>
        /// Writes default values into sheet 0 of the spread; it reads the first sheet info entry
        /// only for its IsReadDataFile flag.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetTK = winFpSpread.Sheets[0];
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Each known value ticks one of three option cells and writes four codes into
                    // W30, X30, Y30 and Z30. For example "2" ticks Q_30, not P_30, and writes
                    // 3801, 3805, 3806 and 3802. Any other value leaves these cells untouched.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheetTK.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheetTK.Cells[CellId_W30[1], CellId_W30[0]].Text = "3751";
                            sheetTK.Cells[CellId_X30[1], CellId_X30[0]].Text = "3755";
                            sheetTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3756";
                            sheetTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3752";
                            break;
                        case "2":
                            sheetTK.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheetTK.Cells[CellId_W30[1], CellId_W30[0]].Text = "3801";
                            sheetTK.Cells[CellId_X30[1], CellId_X30[0]].Text = "3805";
                            sheetTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3806";
                            sheetTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3802";
                            break;
                        case "3":
                            sheetTK.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheetTK.Cells[CellId_W30[1], CellId_W30[0]].Text = "3951";
                            sheetTK.Cells[CellId_X30[1], CellId_X30[0]].Text = "3955";
                            sheetTK.Cells[CellId_Y30[1], CellId_Y30[0]].Text = "3956";
                            sheetTK.Cells[CellId_Z30[1], CellId_Z30[0]].Text = "3952";
                            break;
                    }
                }
                // The agent is treated as missing if either its name or its tax code is null or
                // empty; both option cells are then passed to ChangeValueCell with the same
                // arguments.
                if (string.IsNullOrEmpty(TTinChung.tenDLyThue) || string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheetTK, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetTK, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    // bind selected on ct20_ 1 option
                    if (!sheetInfoTK.IsReadDataFile)
                        sheetTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                }
                // The name is written only together with a non-empty code, so a name with no code
                // is never shown.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sheetTK.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheetTK.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

            }
            catch (Exception ex)
            {
                // The error is logged first and then rethrown, so the caller still sees the
                // failure.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sự kiện thay đổi dữ liệu trên các ô
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Works on whichever sheet is active, not only sheet 0.
                int idxSheetIdx = winFpSpread.ActiveSheetIndex;
                FarPoint.Win.Spread.SheetView mySheet = winFpSpread.Sheets[idxSheetIdx];
                int colIdxE = HTKKFile.ColumnLettersToIndex("BG");
                int colIdxAV = HTKKFile.ColumnLettersToIndex("AV");
                // rowChecks and rowUpdates are parallel arrays of the same length (15): entry i of
                // rowUpdates lists the rows to refresh when row rowChecks[i] changes. iCol is not
                // consulted, so a change anywhere in a listed row triggers the copy.
                int[] rowChecks = { 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 84, 88, 89, 91, 92 };
                int[][] rowUpdates =
                {
                    new[] {79,81,83},
                    new[] {73,79,81,83},
                    new[] {73,79,81,83},
                    new[] {78,79,81,83,85},
                    new[] {78,85},
                    new[] {85},
                    new[] {81},
                    new[] {81},
                    new[] {83},
                    new[] {83},
                    new[] {85},
                    new[] {90},
                    new[] {90},
                    new[] {93},
                    new[] {93}
                };

                // Only the first matching entry is used. For example iRow 76 matches index 3, so
                // rows 78, 79, 81, 83 and 85 each get their BG value copied into AV. A row not in
                // rowChecks copies nothing.
                for (int i = 0; i < rowChecks.Length; i++)
                {
                    if (iRow == rowChecks[i])
                    {
                        foreach (int rowIdx in rowUpdates[i])
                        {
                            // The listed row numbers and the column numbers are one-based, so one
                            // is subtracted from each before indexing Cells.
                            mySheet.Cells[rowIdx - 1, colIdxAV - 1].Value = mySheet.Cells[rowIdx - 1, colIdxE - 1].Value;
                        }
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Các sự kiện click button
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any sheet other than 0 are ignored.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sheetTK = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0]) // Mã đại lý thuế
                    {
                        // Convert.ToBoolean treats a null cell value as false. Unticking either
                        // option never ticks the other, so both can end up false, but they cannot
                        // both stay true.
                        bool ct20_daily = Convert.ToBoolean(sheetTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (ct20_daily)
                            sheetTK.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        // Returns so the other option's check is skipped for this click.
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool ct20_donvi = Convert.ToBoolean(sheetTK.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (ct20_donvi)
                            sheetTK.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm kiểm tra giá trị hợp lệ của tờ khai
        /// </summary>
        /// <param name="levelWarning">Tập hợp key là id sheet Tk, giá trị 2 là bị lỗi dạng pink và 1 là bị lỗi dạng vàng</param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
            Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo, Entity.HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                // A null sheet info skips that sheet's validation, leaving its tab colour
                // unchanged.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // Both sheets are validated first. If either tab is then pink, the method returns
                // false.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;
                // Each key is a tab index. A value of 2 turns the tab pink. A value of 1 turns
                // only a white tab yellow, so pink and yellow tabs stay as they are. Any other
                // value resets the tab to white, even if it is pink. For example, a tab that is
                // already pink with value 2 matches no branch and stays pink.
                foreach (KeyValuePair<int, int> keyValue in levelWarning)
                {
                    int key = keyValue.Key;
                    int value = keyValue.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (value != 1 && value != 2)
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                }
                // true means no pink tab was seen after both checks. Colours set in the loop
                // above do not change this result.
                return true;

            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sets the colour of tab 0. The extra inner braces and the region only group the body.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
            Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo)
        {
            {
                #region Kiểm tra Validate Sheet Idx 0
                try
                {
                    FarPoint.Win.Spread.SheetView sheetTK = winFpSpread.Sheets[0];
                    Entity.HTKKCMCSheetInfo sheetInfoTK = ToKhaiInfo.SheetInfos[0];
                    // The tab colour follows this local: 2 gives pink, 1 gives yellow and anything
                    // else gives white. It starts at 0 and nothing changes it before the check.
                    int levelWarning = 0;
                    if (levelWarning == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else if (levelWarning == 1)
                        winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
                }
                catch (Exception ex)
                {
                    TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    throw ex;
                }
                #endregion
            }
        }
        /// <summary>
        /// Sets the colour of tab 1 in the same way Validate_0 does for tab 0.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, Entity.HTKKCMCToKhaiInfo ToKhaiInfo,
            Entity.HTKKCMCTTinChungInfo TTinChung, Entity.HTKKPeriodInfo PeriodInfo)
        {
            {
                #region Kiểm tra Validate Sheet Idx 1
                try
                {
                    FarPoint.Win.Spread.SheetView sheetPL1 = winFpSpread.Sheets[1];
                    TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                    // With no sheet info the method returns before touching the tab, so its colour
                    // from earlier stays in place.
                    if (sheetInfoPL1 == null)
                        return;
                    // As in Validate_0, 2 maps to pink, 1 to yellow and anything else to white;
                    // the local starts at 0.
                    int levelWarning = 0;
                    if (levelWarning == 2)
                        winFpSpread.TabStrip[1].BackColor = Color.Pink;
                    else if (levelWarning == 1)
                        winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[1].BackColor = Color.White;
                }
                catch (Exception ex)
                {
                    // Logs under this method's name and rethrows, so isValidDuLieuTK also stops,
                    // logs and rethrows.
                    TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    throw ex;
                }
                #endregion
            }
        }
    }
}
