/*
 * Writes the unit of currency into one declaration sheet and keeps a pair of signer checkboxes
 * consistent. AutoBindData_0 copies the unit name and code into the static cell list and the grid,
 * formats a band of numeric rows through formatTheoLoaiTien, and then presets the checkboxes based
 * on whether the shared info holds an agent tax code. ButtonClick_0 keeps the boxes exclusive as
 * the user clicks. When an agent code exists, Validate_0 marks both boxes pink if they are both
 * ticked or both clear, then colours the first tab. Each catch here logs and does not rethrow.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The methods that touch the spreadsheet use only Sheets[0] and SheetInfos[0]. Parsed cell ids
    /// are read with element 1 as the row and element 0 as the column.
    /// </summary>
    public class Tt89DeclarationFormB
    {
        /// <summary>
        /// Tab colour level, as in levelWarning: 1 yellow, 2 pink.
        /// </summary>
        private enum eHTKKMessageLevel { WarningLevel = 1, BusinessLevel = 2 }
        #region Variable
        /// <summary>
        /// Addresses of the donvi and daily signer checkboxes. When an agent tax code exists,
        /// Validate_0 wants exactly one of them ticked.
        /// </summary>
        private string cellId_ct08_donvi = "AW_33";
        private string cellId_ct08_daily = "AC_33";
        /// <summary>
        /// Message cells read through HTKKFile.GetMessage in Validate_0. E_17 gives the text when
        /// both boxes are ticked, and E_16 the text when both are clear.
        /// </summary>
        private string cellId_E16 = "E_16";
        private string cellId_E17 = "E_17";
        
        /// <summary>
        /// Number format passed to InsertNumberCell for unit code "USD"; all other codes get "0".
        /// </summary>
        private string DEFAULT_LOAI_TIEN_KHAC = "0,00";

        /// <summary>
        /// Each access calls ArrayCellId again on the address string.
        /// </summary>
        private int[] CellId_ct08_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct08_donvi); } }
        private int[] CellId_ct08_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct08_daily); } }
      
        private int[] CellId_E16 { get { return GeneralFunctions.ArrayCellId(cellId_E16); } }
        private int[] CellId_E17 { get { return GeneralFunctions.ArrayCellId(cellId_E17); } }
        #endregion

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region gán đơn vị tiền tệ và định dạng theo loại tiền
                // Find returns null when no static cell has this path, and the dereference below
                // then throws. The catch only logs, so every later step, including the checkbox
                // presets, is skipped.
                HTKKCMCCellInfo cellInfo = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ten_DonVi");
                HTKKCMCCellInfo cellInfo2 = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ma_DonVi");

                cellInfo.Value = PeriodInfo.DonViTinhTen;
                cellInfo2.Value = PeriodInfo.DonViTinhMa;

                // Template indexes sit one above the grid's zero-based ones, so a template at row
                // 5, column 3 writes grid cell [4, 2].
                sView.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Text = PeriodInfo.DonViTinhTen;
                sView.Cells[cellInfo2.CellTemplate.RowIndex - 1, cellInfo2.CellTemplate.ColIndex - 1].Text = PeriodInfo.DonViTinhMa;

                formatTheoLoaiTien(winFpSpread.Sheets[0], ToKhaiInfo, PeriodInfo);

                #endregion
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
                // Without an agent tax code, both options go through
                // ChangeValueCell alike; with one, a fresh sheet gets the agent box ticked while
                // a sheet read from a data file keeps its saved choice.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct08_donvi[1], CellId_ct08_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct08_daily[1], CellId_ct08_daily[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo.IsReadDataFile)
                        sView.Cells[CellId_ct08_daily[1], CellId_ct08_daily[0]].Value = true;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Ticking one signer option clears the other; unticking leaves both clear for Validate_0 to
        /// flag. Unlike the first form, this runs on clicks from any active sheet.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                if (idxRow == CellId_ct08_daily[1] && idxCol == CellId_ct08_daily[0])
                {
                    // A null cell Value reads as false, so only a tick clears the other box. The
                    // return skips the second check.
                    bool isDaily = Convert.ToBoolean(sView.Cells[CellId_ct08_daily[1], CellId_ct08_daily[0]].Value);
                    if (isDaily) sView.Cells[CellId_ct08_donvi[1], CellId_ct08_donvi[0]].Value = false;
                    return;
                }
                if (idxRow == CellId_ct08_donvi[1] && idxCol == CellId_ct08_donvi[0])
                {
                    bool isDavi = Convert.ToBoolean(sView.Cells[CellId_ct08_donvi[1], CellId_ct08_donvi[0]].Value);
                    if (isDavi) sView.Cells[CellId_ct08_daily[1], CellId_ct08_daily[0]].Value = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validate_0 swallows its own errors, so this only returns false if the call itself cannot
        /// start.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Key 0 holds the incoming level, or 0 if absent, and a failed signer check raises
                // it to 2. For example, a stored 1 with one box ticked stays 1, so the tab turns
                // yellow.
                int highestLevel = 0; levelWarning.TryGetValue(0, out highestLevel);
                #region Lay data tu SYNEVEL
                string msgCT14DVi = HTKKFile.GetMessage(sView, CellId_E16);
                string msgCT14 = HTKKFile.GetMessage(sView, CellId_E17);
                #endregion
                // A null cell Value reads as false. The rule below only cares whether the two
                // flags are equal.
                bool isDonVi = Convert.ToBoolean(sView.Cells[CellId_ct08_donvi[1], CellId_ct08_donvi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(sView.Cells[CellId_ct08_daily[1], CellId_ct08_daily[0]].Value);
                #region validate ct8
                // Both marks are removed up front, so one ticked box, or no agent code at all,
                // leaves the boxes unmarked without a separate branch.
                HTKKFile.RemoveValidate(sView, CellId_ct08_daily[1], CellId_ct08_daily[0]);
                HTKKFile.RemoveValidate(sView, CellId_ct08_donvi[1], CellId_ct08_donvi[0]);

                // The signer rule runs only when the shared info carries an agent tax code.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both ticked: each box is marked with the E_17 text and the level becomes 2.
                    if (isDonVi == true && isDaiLy == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct08_daily[1], CellId_ct08_daily[0], msgCT14);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct08_donvi[1], CellId_ct08_donvi[0], msgCT14);
                        highestLevel = (int)eHTKKMessageLevel.BusinessLevel;

                    }
                    else if (isDonVi == false && isDaiLy == false)
                    {
                        // Both clear: each box is marked with the E_16 text and the level becomes
                        // 2.
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct08_daily[1], CellId_ct08_daily[0], msgCT14DVi);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct08_donvi[1], CellId_ct08_donvi[0], msgCT14DVi);
                        highestLevel = (int)eHTKKMessageLevel.BusinessLevel;
                    }
                }
                #endregion
                #region Xu ly hien thi color tren tab
                // Level 2 gives pink, level 1 gives yellow, and any other value, including 0,
                // gives white.
                if (highestLevel == (int)eHTKKMessageLevel.BusinessLevel)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (highestLevel == (int)eHTKKMessageLevel.WarningLevel)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged only. If a step throws before the colouring, the tab keeps
                // whatever colour it had.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void formatTheoLoaiTien(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            // loại tiền khác hoặc loại tiền là USD

            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

            foreach (HTKKCMCCellInfo cellInfo in sheetInfo.StaticCells)
            {
                // Only template rows 61 to 66 inclusive are reformatted, with their indexes passed
                // as stored. "USD" must match exactly, so a row-61 cell with code "USD" gets
                // "0,00" while "usd" gets "0".
                if (cellInfo.CellTemplate.RowIndex >= 61 && cellInfo.CellTemplate.RowIndex <= 66)
                    GeneralFunctions.InsertNumberCell(sView, cellInfo.CellTemplate.RowIndex, cellInfo.CellTemplate.ColIndex, cellInfo.Value, cellInfo.Validate, (PeriodInfo.DonViTinhMa == "USD") ? DEFAULT_LOAI_TIEN_KHAC : "0");
            }
        }
    }
}
