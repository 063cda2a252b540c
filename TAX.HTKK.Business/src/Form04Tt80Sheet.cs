/*
 * Fills in and checks the first sheet of a declaration using its reporting period. AutoBindData_0
 * writes the period length in months to cell CR_15. For period type D it also locks two cells and
 * clears two formulas, and for period type Y it copies a settlement name and code into S_27 and
 * CR_27. isValidDuLieuTK runs its checks only for type Y with SheetInfos[1] present: BH_44 and
 * BH_45 are marked pink when their sum, annualised for periods over twelve months, exceeds
 * 200000000000, and BH_52 is marked yellow when it differs from E_26 on the second sheet. It then
 * colours the first tab by the worst level found. FinishImportXML copies BS_48's text into BH_48.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
namespace TAX.HTKK.Business
{
    public class Form04Tt80Sheet
    {
        /// <summary>
        /// Each property parses its cellId_ field on every read via GeneralFunctions.ArrayCellId.
        /// Callers use element [1] as the row and [0] as the column.
        /// </summary>
        private int[] CellId_ct16
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16); }
        }

        private int[] CellId_ct16_ma
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16_ma); }
        }
        private int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct22); }
        }
        private int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }
        private int[] CellId_ct24
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct24); }
        }
        private int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct25); }
        }

        /// <summary>
        /// BH_54 to BH_57 are the cells changed for period type D, and BS_48 and BH_48 are the copy
        /// source and target in FinishImportXML.
        /// </summary>
        private string cellId_ct16 = "BH_48";
        private string cellId_ct16_ma = "BS_48";
        private string cellId_ct22 = "BH_54";
        private string cellId_ct23 = "BH_55";
        private string cellId_ct24 = "BH_56";
        private string cellId_ct25 = "BH_57";

        #region BindPeriodValues
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] period_cell = GeneralFunctions.ArrayCellId("CR_15");
                int[] period_cell1 = GeneralFunctions.ArrayCellId("S_27");
                int[] period_cell2 = GeneralFunctions.ArrayCellId("CR_27");
                HTKKCMCSheetInfo sheetInfotk = ToKhaiInfo.SheetInfos[0];
                // ParseExact throws on a date not in dd/MM/yyyy form. The catch logs it, leaving
                // the period cell and all later cells unchanged.
                DateTime tungay = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                DateTime denngay = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                // Subtracting TuNgay from DenNgay gives a positive day count for a normal period.
                // Dividing by 365.25 / 12 = 30.4375 days gives months rounded to three places,
                // e.g. 365 days gives 11.992.
                double total = Math.Round((denngay.Subtract(tungay).Days / (365.25 / 12)), 3);
                sView.Cells[period_cell[1], period_cell[0]].Value = total;

                // For period type D, BH_54 and BH_55 are set Locked and the formulas in BH_56 and
                // BH_57 are cleared, so those two cells no longer compute.
                if (PeriodInfo.KieuKy == "D")
                {
                    sView.Cells[CellId_ct22[1], CellId_ct22[0]].Locked = true;
                    sView.Cells[CellId_ct23[1], CellId_ct23[0]].Locked = true;
                    sView.Cells[CellId_ct24[1], CellId_ct24[0]].Formula = "";
                    sView.Cells[CellId_ct25[1], CellId_ct25[0]].Formula = "";
                }

              
                // For type Y, the name and code are written only when a code exists; otherwise
                // S_27 and CR_27 keep whatever they held.
                if (PeriodInfo.KieuKy == "Y" && !string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[period_cell1[1], period_cell1[0]].Value = PeriodInfo.TenQuyetToan;
                    sView.Cells[period_cell2[1], period_cell2[0]].Value = PeriodInfo.MaQuyetToan;
                }

            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region OnCellChangeNoop
        /// <summary>
        /// The body is empty, so a cell change triggers no recalculation for this sheet.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region isValidDuLieuTK_
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            try
            {
                int level1 = 0; ;
                // level1 starts from the level recorded for tab 0 in levelWarning, or 0 when the
                // map has no entry for it. The checks below only set 1 or 2, and 1 never replaces
                // 2, so a starting level of 1 or 2 is kept or raised, never lowered.
                bool isErr = levelWarning.TryGetValue(0, out level1);


                // A null SheetInfos[1] skips all the type-Y checks below.
                HTKKCMCSheetInfo sheetInfoPL01 = ToKhaiInfo.SheetInfos[1];

                SheetView sheetTK = winFpSpread.Sheets[0];
                SheetView sv02 = winFpSpread.Sheets[1];

                int[] cellId4 = GeneralFunctions.ArrayCellId("BH_44");
                int[] cellId5 = GeneralFunctions.ArrayCellId("BH_45");
                int[] cellId571 = GeneralFunctions.ArrayCellId("BH_51");
                int[] cellId5711 = GeneralFunctions.ArrayCellId("BH_52");

                // The four cells are read as numbers through ConvertHelpers.ConvertToDouble.
                double tu_ngay = ConvertHelpers.ConvertToDouble(sheetTK.Cells[cellId4[1], cellId4[0]].Value);
                double den_ngay = ConvertHelpers.ConvertToDouble(sheetTK.Cells[cellId5[1], cellId5[0]].Value);
                double tien_thue4 = ConvertHelpers.ConvertToDouble(sheetTK.Cells[cellId571[1], cellId571[0]].Value);
                double tien_thue41 = ConvertHelpers.ConvertToDouble(sheetTK.Cells[cellId5711[1], cellId5711[0]].Value);
                //validate tu ngay den ngay
                HTKKFile.RemoveValidate(sheetTK, cellId4[1], cellId4[0], false);
                HTKKFile.RemoveValidate(sheetTK, cellId5[1], cellId5[0], false);
                // BH_44 and BH_45 lose their marks on every call, so an old pink mark disappears
                // when the period is not Y or the condition no longer holds. BH_52 is cleared only
                // inside the later branch.
                if (PeriodInfo.KieuKy == "Y")
                {
                    if (sheetInfoPL01 != null)
                    {
                        // The message texts passed to the pink and yellow markers come from column
                        // E, row indices 28 and 27, of the last sheet.
                        string okCell = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                        string cell2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                        string fromDate = PeriodInfo.TuNgay;
                        string toDate = PeriodInfo.DenNgay;
                        DateTime t1 = ConvertHelpers.ConvertToDateTime(fromDate, "dd/MM/yyyy");
                        DateTime t2 = ConvertHelpers.ConvertToDateTime(toDate, "dd/MM/yyyy");

                        // Counts calendar months, including both end months. January to December
                        // of one year gives 0*12 + 12 - 1 + 1 = 12, and July to December of the
                        // next year gives 12 + 12 - 7 + 1 = 18.
                        int diffTemp = (((t2.Year - t1.Year) * 12) + t2.Month - t1.Month) + 1;
                        // Zero arises only when the end month is one before the start month.
                        // Forcing 1 keeps the divisor below from being zero.
                        if (diffTemp == 0)
                        {
                            diffTemp = 1;
                        }

                        // For periods over twelve months the sum is scaled to a twelve-month
                        // figure before comparing. For example, 300000000000 over 18 months
                        // becomes 200000000000, which does not exceed the limit.
                        if (diffTemp > 12)
                        {
                            if ((tu_ngay + den_ngay) / diffTemp * 12 > 200000000000)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetTK, cellId4[1], cellId4[0], okCell, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetTK, cellId5[1], cellId5[0], okCell, 0);
                                level1 = 2;
                            }
                        }
                        else
                        {
                            // Periods of twelve months or fewer compare the raw sum without
                            // scaling.
                            if (tu_ngay + den_ngay > 200000000000)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetTK, cellId4[1], cellId4[0], okCell, 0);
                                HTKKFile.SetNodeBackGroundPink(sheetTK, cellId5[1], cellId5[0], okCell, 0);
                                level1 = 2;
                            }
                        }

                        // The BH_52 check runs only when BH_52 is at most BH_51. In that case its
                        // mark is cleared, and it gets a yellow mark if it differs from E_26 on
                        // the second sheet.
                        if (tien_thue41 <= tien_thue4)
                        {
                            HTKKFile.RemoveValidate(sheetTK, cellId5711[1], cellId5711[0], false);
                            int[] cell = GeneralFunctions.ArrayCellId("E_26");

                            double so_tien_thue = ConvertHelpers.ConvertToDouble(sv02.Cells[cell[1], cell[0]].Value);
                            if (tien_thue41 != so_tien_thue)
                            {
                                HTKKFile.SetNodeBackGroundYellow(sheetTK, cellId5711[1], cellId5711[0], cell2);
                                // A yellow result never replaces an earlier pink level.
                                if (level1 != 2)
                                {
                                    level1 = 1;
                                }
                            }
                        }
                    }
                }
                // Tab 0's colour is set outright from level1, so a pink or yellow tab returns to
                // white when level1 ends as anything other than 1 or 2.
                if (level1 == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level1 == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                return true;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                // Rethrown after logging so the caller sees the failure.
                throw e;
            }
        }
        #endregion

        #region FinishImportXML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView fp1 = winFpSpread.Sheets[0];

                // Copies the displayed Text of BS_48 into BH_48 on the first sheet, setting Text
                // rather than Value.
                string temp = fp1.Cells[CellId_ct16_ma[1], CellId_ct16_ma[0]].Text;
                fp1.Cells[CellId_ct16[1], CellId_ct16[0]].Text = temp;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw e;
            }
        }
        #endregion
    }
}
