/*
 * Drives the first sheet of a FarPoint Spread declaration form: it fills defaults, reacts to cell
 * edits and box clicks, and validates the entries. AutoBindData_0 ticks one of three period-type
 * boxes, writes fixed codes into row 31 and sets the filer/agent box pair from whether an agent
 * tax code is present. CellChange_0 copies formula results from column BG into input column AV for
 * rows tied to the edited row, and Validate_0 later compares those same AV cells against BG.
 * Validate_0 marks bad cells pink, using messages read from cells of the sheet, and colours tab 0;
 * isValidDuLieuTK reads that colour to decide its result. All working state lives in the sheet
 * cells and tab colours; the class itself holds only cell ids.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace TAX.HTKK.Business
{
    public class Tt89DeclarationSheet
    {
        /// <summary>
        /// Each CellId_ property parses its id string again on every read. Callers use index 1 of
        /// the result as the row and index 0 as the column.
        /// </summary>
        private string cellId_O30 = "O_30";
        private int[] CellId_O30 { get { return GeneralFunctions.ArrayCellId(cellId_O30); } }
        private string cellId_P30 = "P_30";
        private int[] CellId_P30 { get { return GeneralFunctions.ArrayCellId(cellId_P30); } }
        private string cellId_Q30 = "Q_30";
        private int[] CellId_Q30 { get { return GeneralFunctions.ArrayCellId(cellId_Q30); } }



        /// <summary>
        /// Row 31 cells that AutoBindData_0 fills with fixed codes, depending on the period type.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        private int[] CellId_Y31 { get { return GeneralFunctions.ArrayCellId("Y_31"); } }
        private int[] CellId_Z31 { get { return GeneralFunctions.ArrayCellId("Z_31"); } }
        private int[] CellId_AA31 { get { return GeneralFunctions.ArrayCellId("AA_31"); } }

        /// <summary>
        /// The filer box (AU_52) and the agent box (Y_52). ButtonClick_0 and Validate_0 keep at
        /// most one of them ticked.
        /// </summary>
        private string cellId_ct12_donvi = "AU_52";
        private int[] CellId_ct12_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct12_donvi); } }
        private string cellId_ct12_daily = "Y_52";
        private int[] CellId_ct12_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct12_daily); } }

        /// <summary>
        /// Each AV cell is an input whose value is compared with the formula cell in BG on the same
        /// row.
        /// </summary>
        private int[] CellId_ct18 { get { return GeneralFunctions.ArrayCellId("AV_66"); } }
        private int[] CellId_ct18_CThuc { get { return GeneralFunctions.ArrayCellId("BG_66"); } }

        private int[] CellId_ct21 { get { return GeneralFunctions.ArrayCellId("AV_69"); } }
        private int[] CellId_ct21_CThuc { get { return GeneralFunctions.ArrayCellId("BG_69"); } }

        private int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId("AV_71"); } }
        private int[] CellId_ct23_CThuc { get { return GeneralFunctions.ArrayCellId("BG_71"); } }

        private int[] CellId_ct24 { get { return GeneralFunctions.ArrayCellId("AV_72"); } }
        private int[] CellId_ct24_CThuc { get { return GeneralFunctions.ArrayCellId("BG_72"); } }

        /// <summary>
        /// Start and end dates, both checked in Validate_0 as dd/MM/yyyy.
        /// </summary>
        private int[] CellId_ctTuNgay { get { return GeneralFunctions.ArrayCellId("Y_24"); } }
        private int[] CellId_ctDenNgay { get { return GeneralFunctions.ArrayCellId("AM_24"); } }

        /// <summary>
        /// Works only on sheet 0 and the first sheet info. A TieuMucHachToanVal of "1", "3" or "2"
        /// ticks exactly one of O30, P30 and Q30 and clears the other two. Any other value, or
        /// null, leaves all three boxes and row 31 as they were.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                #region Dữ liệu mẫu
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;

                            // Cases 1 and 3 fill X31 and Z31 and leave Y31 alone. Case 2 fills
                            // only Y31, so text already in the other row-31 cells is kept.
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                            sheet.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3756";
                            break;
                        case "3":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;

                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                            sheet.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3956";
                            break;
                        case "2":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;

                            sheet.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3802";
                            break;
                    }
                }

                // Without an agent tax code, both the filer and the agent
                // choices are reset.
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct12_donvi[1], CellId_ct12_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct12_daily[1], CellId_ct12_daily[0], true, "", false);
                }
                else
                {
                    // When the sheet was loaded from a saved data file, the stored choice is kept.
                    // Otherwise the agent box is ticked by default. The filer box is not cleared
                    // on this path.
                    if (!sheetInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct12_daily[1], CellId_ct12_daily[0]].Value = true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logs under this method's name and rethrows, so the caller still sees the
                // failure. The other methods end the same way.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Tính toán dữ liệu khi thay đổi giá trị trong ô
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Reads the active sheet, unlike AutoBindData_0 and Validate_0, which always use
                // sheet 0.
                int idxSheet = winFpSpread.ActiveSheetIndex;
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[idxSheet];
                #region Stand
                int iColStandIndex = HTKKFile.ColumnLettersToIndex("BG");
                int iColInputIndex = HTKKFile.ColumnLettersToIndex("AV");
                // listRow[i] pairs with listCol1[i]. When iRow equals a listRow entry, every row
                // number in the matching array has its BG value copied into AV. Example: iRow 68
                // copies BG69 to AV69 and BG71 to AV71, while iRow 64 copies only row 72. A row
                // that is not in listRow changes nothing.
                int[] listRow = new int[] { 63, 64, 65, 68, 69, 70 };
                int[][] listCol1 = new int[][]
                {
                    new int[]{66, 69, 71},
                    new int[]{72},
                    new int[]{66},new int[]{69, 71},new int[]{71},new int[]{71, 72}
                };
                int[][] position = listCol1;

                for (int i = 0; i < listRow.Length; i++)
                {
                    if (iRow == listRow[i])
                    {
                        int[] cols = position[i];
                        for (int j = 0; j < cols.Length; j++)
                        {
                            int col = cols[j];
                            // Despite its name, col holds a row number. Both it and the column
                            // indexes are reduced by one before they are used as cell indexes.
                            // This replaces whatever was typed in AV on that row.
                            sheet.Cells[col - 1, iColInputIndex - 1].Value = sheet.Cells[col - 1, iColStandIndex - 1].Value;
                        }
                        // The listRow values are distinct, so stopping at the first match loses
                        // nothing.
                        break;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý khi click button
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                // Clicks on any sheet other than the first are ignored.
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[idxSheet];

                    if (idxRow == CellId_ct12_daily[1] && idxCol == CellId_ct12_daily[0])
                    {
                        Boolean ctLoai_daily = Convert.ToBoolean(sheet.Cells[CellId_ct12_daily[1], CellId_ct12_daily[0]].Value);

                        // Ticking one box clears the other. Unticking does not tick the other,
                        // which can leave both empty; Validate_0 then flags that.
                        if (ctLoai_daily)
                            sheet.Cells[CellId_ct12_donvi[1], CellId_ct12_donvi[0]].Value = false;

                        return;
                    }

                    // Mirrors the agent case: ticking the filer box clears the agent box, and
                    // unticking it changes nothing else.
                    if (idxRow == CellId_ct12_donvi[1] && idxCol == CellId_ct12_donvi[0])
                    {
                        Boolean ctLoai_donvi = Convert.ToBoolean(sheet.Cells[CellId_ct12_donvi[1], CellId_ct12_donvi[0]].Value);

                        if (ctLoai_donvi)
                            sheet.Cells[CellId_ct12_daily[1], CellId_ct12_daily[0]].Value = false;

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs Validate_0 first, so tab 0's colour reflects the current data. It returns false if
        /// tab 0 or tab 1 is pink. Otherwise it applies levelWarning, which is keyed by tab index:
        /// 2 makes the tab pink, 1 makes it yellow only if it is white, and any other value makes
        /// it white. The result is still true after this loop, because the pink check ran before
        /// it.
        /// </summary>
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                if (((winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink))) return false;

                int key;
                int value;
                foreach (var item in levelWarning)
                {
                    key = item.Key;
                    value = item.Value;
                    // Example: {1: 1} turns a white tab 1 yellow but leaves a pink tab 1 pink. {1:
                    // 0} resets tab 1 to white whatever its colour.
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
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Check logic du lieu to khai
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                int maxLevel = 0;
                #region Binding các CellId
                // E_19 supplies the missing-value message, E_25 the both-ticked one, E_28 the
                // start-after-end one, E_29 the bad-date one, E_26 the formula-mismatch one and
                // E_13 the bad-tax-code one.
                string messageErr_0 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_19"));
                string messageErr_1 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_25"));
                string messageErr_2 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_28"));
                string messageErr_3 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29"));
                string messageErr_4 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_26"));
                string messageErr_5 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_13"));

                Boolean ctLoai_donvi = Convert.ToBoolean(sheet.Cells[CellId_ct12_donvi[1], CellId_ct12_donvi[0]].Value);
                Boolean ctLoai_daily = Convert.ToBoolean(sheet.Cells[CellId_ct12_daily[1], CellId_ct12_daily[0]].Value);
                #endregion

                #region Chỉ tiêu số 12
                // With an agent tax code, exactly one of the two boxes must be ticked; both or
                // neither marks both cells. Without one, the boxes are not checked and their marks
                // are cleared.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (ctLoai_donvi && ctLoai_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct12_daily[1], CellId_ct12_daily[0], messageErr_1, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct12_donvi[1], CellId_ct12_donvi[0], messageErr_1, 0);
                        maxLevel = 2;
                    }
                    else if (!ctLoai_donvi && !ctLoai_daily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct12_daily[1], CellId_ct12_daily[0], messageErr_0, 0);
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct12_donvi[1], CellId_ct12_donvi[0], messageErr_0, 0);
                        maxLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, CellId_ct12_daily[1], CellId_ct12_daily[0], false);
                        HTKKFile.RemoveValidate(sheet, CellId_ct12_donvi[1], CellId_ct12_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, CellId_ct12_daily[1], CellId_ct12_daily[0], false);
                    HTKKFile.RemoveValidate(sheet, CellId_ct12_donvi[1], CellId_ct12_donvi[0], false);
                }
                #endregion

                #region Chỉ tiêu 13
                string ctTuNgay = sheet.Cells[CellId_ctTuNgay[1], CellId_ctTuNgay[0]].Text;
                string ctDenNgay = sheet.Cells[CellId_ctDenNgay[1], CellId_ctDenNgay[0]].Text;
                Boolean tungay = false;
                Boolean denngay = false;
                // The marks are cleared up front because the branches below only add marks.
                HTKKFile.RemoveValidate(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], false);
                HTKKFile.RemoveValidate(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], false);

                DateTime dtTuNgay;
                if (!string.IsNullOrEmpty(ctTuNgay))
                {
                    // A date must be non-empty, parse as dd/MM/yyyy and fall no earlier than 1
                    // January 1900. An empty cell gets the missing-value message and an unparsable
                    // or earlier one gets the date message.
                    if (HTKKFormater.IsDateTime(ctTuNgay, "dd/MM/yyyy", out dtTuNgay) && dtTuNgay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                    {
                        tungay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], messageErr_3, 0);
                        maxLevel = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], messageErr_0, 0);
                    maxLevel = 2;
                }

                DateTime dtDenNgay;
                if (!string.IsNullOrEmpty(ctDenNgay))
                {
                    if (HTKKFormater.IsDateTime(ctDenNgay, "dd/MM/yyyy", out dtDenNgay) && dtDenNgay >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture))
                    {
                        denngay = true;
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], messageErr_3, 0);
                        maxLevel = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], messageErr_0, 0);
                    maxLevel = 2;
                }

                if (!string.IsNullOrEmpty(ctDenNgay) && !string.IsNullOrEmpty(ctTuNgay))
                {
                    if (tungay && denngay)
                    {
                        // tungay and denngay are true only when both earlier parses succeeded.
                        // These calls just give dtTuNgay and dtDenNgay definite values under C#
                        // definite-assignment rules. An equal start and end date passes.
                        HTKKFormater.IsDateTime(ctTuNgay, "dd/MM/yyyy", out dtTuNgay);
                        HTKKFormater.IsDateTime(ctDenNgay, "dd/MM/yyyy", out dtDenNgay);
                        if (dtTuNgay > dtDenNgay)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctTuNgay[1], CellId_ctTuNgay[0], messageErr_2, 0);
                            HTKKFile.SetNodeBackGroundPink(sheet, CellId_ctDenNgay[1], CellId_ctDenNgay[0], messageErr_2, 0);
                            maxLevel = 2;
                        }
                    }
                }
                #endregion

                #region Chỉ tiêu mã số thuế
                // The tax code at X_50 is optional: an empty cell passes, and only a non-empty
                // value is checked by ValidateBase.CheckMaSoThue.
                int[] cellIdMst = GeneralFunctions.ArrayCellId("X_50");
                string cellMst = sheet.Cells[cellIdMst[1], cellIdMst[0]].Text;
                HTKKFile.RemoveValidate(sheet, cellIdMst[1], cellIdMst[0], false);
                if (!string.IsNullOrEmpty(cellMst))
                {
                    if (!ValidateBase.CheckMaSoThue(cellMst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cellIdMst[1], cellIdMst[0], messageErr_5, 0);
                        maxLevel = 2;
                    }
                }
                #endregion

                #region Check cong thuc
                // These are the sheet rows whose AV input is checked against the BG formula. They
                // are the rows that CellChange_0 fills.
                int[] cellMashId = new int[] { 66, 69, 71, 72 };
                for (int i = 0; i < cellMashId.Length; i++)
                {
                    int[] cellIdInput = GeneralFunctions.ArrayCellId(string.Concat("AV_", cellMashId[i]));
                    int[] cellIdFomular = GeneralFunctions.ArrayCellId(string.Concat("BG_", cellMashId[i]));

                    double cellIdFomularValue = ConvertHelpers.ConvertToDouble(sheet.Cells[cellIdFomular[1], cellIdFomular[0]].Value);
                    double cellIdInputValue = ConvertHelpers.ConvertToDouble(sheet.Cells[cellIdInput[1], cellIdInput[0]].Value);
                    double chenhlech = 0;

                    // Only the background is cleared here; it is set again below if the value is
                    // still off.
                    HTKKFile.RemoveValidateBackGround(sheet, cellIdInput[1], cellIdInput[0]);
                    // The allowed gap is 0.1% of the formula's size, capped at 5. Example: BG 2000
                    // gives a gap of 2, so AV must lie within 1998..2002. BG 10000 gives 10, which
                    // is capped to 5. BG 0 gives 0, so only 0 passes.
                    chenhlech = (Math.Abs(cellIdFomularValue) * 0.001) < 5 ? Math.Abs(cellIdFomularValue) * 0.001 : 5;
                    //So sánh giá trị
                    if (Math.Abs(cellIdInputValue) > (Math.Abs(cellIdFomularValue) + chenhlech) || Math.Abs(cellIdInputValue) < (Math.Abs(cellIdFomularValue) - chenhlech))
                    {
                        // Both sides are compared as absolute values, so an input of -2000 against
                        // a formula of 2000 passes.
                        HTKKFile.SetNodeBackGroundPink(sheet, cellIdInput[1], cellIdInput[0], messageErr_4, 0);
                        maxLevel = 2;
                    }
                }
                #endregion

                #region Return lỗi
                // Only this method's own results decide tab 0's colour. Any colour set earlier on
                // tab 0 is overwritten here.
                if (maxLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (maxLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
