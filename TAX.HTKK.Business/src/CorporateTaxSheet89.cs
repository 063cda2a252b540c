/*
 * Writes period values into the first sheet of a corporate tax form and checks the column J
 * entries of every table on that sheet, both in a full pass and as single cells change.
 * AutoBindData_0 finds cells either by address text through GeneralFunctions.ArrayCellId, used as
 * [column, row], or by XML path among the sheet's static cells, whose template indexes are reduced
 * by one. isValidDuLieuTK marks duplicate and dash-prefixed column J entries pink. CellChange_0
 * repeats only the dash check for the edited row, and both methods set the first tab colour from
 * what they find.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Drawing;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class CorporateTaxSheet89
    {
        #region ---------------Autobind data sheet kê khai
        /// <summary>
        /// Thi t cho AutoBind Data to Excel
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception is logged and swallowed, so a failed date parse or a missing static
            // cell skips every later step.
            try
            {
                int[] cellId_ct15 = GeneralFunctions.ArrayCellId("CR_15");
                int[] cellId_ct26 = GeneralFunctions.ArrayCellId("S_27");
                int[] cellId_ct27 = GeneralFunctions.ArrayCellId("CR_27");

                int[] cellId_ct16 = GeneralFunctions.ArrayCellId("CS_11");
                int[] cellId_ct17 = GeneralFunctions.ArrayCellId("CT_11");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                DateTime dDate = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime eDate = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // Months are whole days divided by 30.4375, rounded to three decimals: 182 days
                // gives 5.979.
                double sThang = Math.Round(eDate.Subtract(dDate).Days / (30.4375), 3);
                sView.Cells[cellId_ct15[1], cellId_ct15[0]].Value = sThang;//Ct15

                if (PeriodInfo.KieuKy == "D")
                {
                    // List.Find returns null when no static cell has the path. The next lines then
                    // throw, and the catch ends the binding before the yearly and fiscal-year
                    // steps.
                    HTKKCMCCellInfo ct15 = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct15");
                    HTKKCMCCellInfo ct16 = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct16");
                    HTKKCMCCellInfo ct17 = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct17");
                    HTKKCMCCellInfo ct18 = sheetInfo.StaticCells.Find(x => x.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct18");

                    // For period type "D", ct15 and ct16 are locked at 0 and ct17 and ct18 lose
                    // their formulas.
                    sView.Cells[ct15.CellTemplate.RowIndex - 1, ct15.CellTemplate.ColIndex - 1].Locked = true;
                    sView.Cells[ct15.CellTemplate.RowIndex - 1, ct15.CellTemplate.ColIndex - 1].Value = 0; //Ct15
                    sView.Cells[ct16.CellTemplate.RowIndex - 1, ct16.CellTemplate.ColIndex - 1].Locked = true;
                    sView.Cells[ct16.CellTemplate.RowIndex - 1, ct16.CellTemplate.ColIndex - 1].Value = 0; //ct16

                    sView.Cells[ct17.CellTemplate.RowIndex - 1, ct17.CellTemplate.ColIndex - 1].Formula = ""; //Ct17
                    sView.Cells[ct18.CellTemplate.RowIndex - 1, ct18.CellTemplate.ColIndex - 1].Formula = ""; //ct18
                }

                if (PeriodInfo.KieuKy == "Y" && !string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellId_ct26[1], cellId_ct26[0]].Value = PeriodInfo.TenQuyetToan;//ct26
                    sView.Cells[cellId_ct27[1], cellId_ct27[0]].Value = PeriodInfo.MaQuyetToan;//ct27
                }

                // The end date text is derived from the start date by
                // GeneralFunctions.GetNgayTaiChinhDen. Both cells are left as they are when no
                // start date is given.
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    sView.Cells[cellId_ct16[1], cellId_ct16[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    sView.Cells[cellId_ct17[1], cellId_ct17[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// Returns true unless an exception is rethrown, so results are carried by the cell marks
        /// and the tab colour. The entry for key 0 of levelWarning sets the starting level and is
        /// not updated.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);

                SheetView view = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int ngaySinhCoTheCol = HTKKFile.ColumnLettersToIndex("J");

                string warningMsg1 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_25"));
                string warningMsg2 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_26"));

                foreach (HTKKCMCTableInfo table in sheetInfo.Tables)
                {
                    // DataLocationTemplateRowStart is 1-based, so table row rowIndex sits at view
                    // row startRow + rowIndex - 1. With a start of 20, the first row is view row
                    // 19.
                    int startRow = table.Location.DataLocationTemplateRowStart;
                    for (int rowIndex = 0; rowIndex < table.RowsValues.Count; rowIndex++)
                    {
                        string month = view.Cells[startRow + rowIndex - 1, (ngaySinhCoTheCol - 1)].Text.Trim();

                        // The mark is cleared before the checks so that a corrected entry loses
                        // its colour. Empty entries skip both checks and stay unmarked.
                        HTKKFile.RemoveValidate(view, (startRow + rowIndex - 1), (ngaySinhCoTheCol - 1), false);
                        if (string.IsNullOrEmpty(month)) continue;
                        // When GeneralFunctions.GetRowIndexInSViewByCompare returns more than one
                        // row index for this text, the cell is marked pink with the E_25 message.
                        List<int> listIndexSameValue = GeneralFunctions.GetRowIndexInSViewByCompare(view, table, ngaySinhCoTheCol, month);
                        if (listIndexSameValue.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, (startRow + rowIndex - 1), (ngaySinhCoTheCol - 1), warningMsg1, 0); //to khai
                            level = 2;
                        }

                        string monthInput = view.Cells[startRow + rowIndex - 1, (ngaySinhCoTheCol - 1)].Text.Trim();
                        // Any text starting with three dashes matches, which already covers text
                        // starting with five. Such entries are marked with the E_26 message.
                        if (monthInput.StartsWith("-----") || monthInput.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, (startRow + rowIndex - 1), (ngaySinhCoTheCol - 1), warningMsg2, 0); //to khai
                            level = 2;
                        }
                    }
                }

                if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region ---- CellChange
        /// <summary>
        /// There is no try block here, so a missing "04_TNDN_1" table makes Find return null and
        /// the next line throws to the caller.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            SheetView view = winFpSpread.Sheets[0];

            HTKKCMCTableInfo table0 = sheetInfo.Tables.Find(table => table.TableName == "04_TNDN_1");
            // iRow and iCol are compared as 1-based indexes. The range is inclusive at both ends,
            // so with a start of 20 and 3 rows it accepts rows 20 to 23.
            if (iRow >= table0.Location.DataLocationTemplateRowStart && iRow <= table0.Location.DataLocationTemplateRowStart + table0.RowsValues.Count)
            {
                int ngaySinhCoTheCol = HTKKFile.ColumnLettersToIndex("J");
                int level = 0;
                if (iCol == ngaySinhCoTheCol)
                {
                    string warningMsg1 = HTKKFile.GetMessage(view, GeneralFunctions.ArrayCellId("E_26"));
                    string month = view.Cells[(int)iRow - 1, (ngaySinhCoTheCol - 1)].Text.Trim();
                    // Only the dash check runs here; the duplicate check is left to
                    // isValidDuLieuTK.
                    if (month.StartsWith("-----") || month.StartsWith("---"))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, (int)iRow - 1, (ngaySinhCoTheCol - 1), warningMsg1, 0); //to khai
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(view, (int)iRow - 1, (ngaySinhCoTheCol - 1), false);

                    // The tab is set to pink or white from this single cell alone, replacing the
                    // colour the full check set.
                    if (level == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else winFpSpread.TabStrip[0].BackColor = Color.White;
                }
            }
        }
        #endregion
        #endregion
    }
}
