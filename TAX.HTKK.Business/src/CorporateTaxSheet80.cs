/*
 * Writes period values into the first sheet of a corporate tax form, checks some totals on that
 * sheet against a limit and against a total on the second sheet, and copies one cell's text into
 * another in FinishImportXML. Cell addresses are text such as "BH_48", which
 * GeneralFunctions.ArrayCellId turns into an array used as [column, row]. Checks mark single cells
 * pink or yellow through HTKKFile, then colour the first tab by the worst level found.
 * AutoBindData_0 logs and swallows its exceptions, while isValidDuLieuTK and FinishImportXML log
 * and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using Newtonsoft.Json;
using System.Data.OleDb;

namespace TAX.HTKK.Business
{
    public class CorporateTaxSheet80
    {
        #region ---------------Autobind data sheet kê khai
        /// <summary>
        /// Thi t cho AutoBind Data to Excel
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Any exception is logged and swallowed, including a date that does not match
            // dd/MM/yyyy, so every step after the failing one is skipped and the sheet is left
            // partly filled.
            try
            {
                // Each id array is read as Cells[id[1], id[0]], row then column. The locals
                // cellId_ct16 and cellId_ct17 hide the same-named string fields, so here they mean
                // CS_11 and CT_11, not BH_48.
                int[] cellId_ct15 = GeneralFunctions.ArrayCellId("CR_15");
                int[] cellId_ct26 = GeneralFunctions.ArrayCellId("S_27");
                int[] cellId_ct27 = GeneralFunctions.ArrayCellId("CR_27");

                int[] cellId_ct16 = GeneralFunctions.ArrayCellId("CS_11");
                int[] cellId_ct17 = GeneralFunctions.ArrayCellId("CT_11");

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                DateTime dDate = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                DateTime eDate = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // Months in the period are the whole days between the two dates divided by
                // 30.4375, rounded to three decimals: 364 days gives 11.959, and 365.25 days would
                // give 12.000. The end day itself is not counted.
                double sThang = Math.Round(eDate.Subtract(dDate).Days / (30.4375), 3);
                sView.Cells[cellId_ct15[1], cellId_ct15[0]].Value = sThang;//Ct15

                // For period type "D" the ct22 and ct23 cells become read-only, and the ct24 and
                // ct25 cells lose their formulas, so they no longer compute from other cells.
                if (PeriodInfo.KieuKy == "D")
                {
                    sView.Cells[CellId_ct22[1], CellId_ct22[0]].Locked = true;//ct22
                    sView.Cells[CellId_ct23[1], CellId_ct23[0]].Locked = true;//ct23

                    sView.Cells[CellId_ct24[1], CellId_ct24[0]].Formula = ""; //Ct24
                    sView.Cells[CellId_ct25[1], CellId_ct25[0]].Formula = ""; //ct25
                }

                // The settlement name and code are written only for yearly periods that carry a
                // settlement code.
                if (PeriodInfo.KieuKy == "Y" && !string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[cellId_ct26[1], cellId_ct26[0]].Value = PeriodInfo.TenQuyetToan;//ct26
                    sView.Cells[cellId_ct27[1], cellId_ct27[0]].Value = PeriodInfo.MaQuyetToan;//ct27
                }

                // The end date text is derived from the start date by
                // GeneralFunctions.GetNgayTaiChinhDen. With no start date both cells keep their
                // earlier content.
                if (!string.IsNullOrEmpty(HeaderInfo.NgayBatDauNamTaiChinh))
                {
                    sView.Cells[cellId_ct16[1], cellId_ct16[0]].Text = HeaderInfo.NgayBatDauNamTaiChinh;
                    sView.Cells[cellId_ct17[1], cellId_ct17[0]].Text = GeneralFunctions.GetNgayTaiChinhDen(HeaderInfo.NgayBatDauNamTaiChinh);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever no exception occurs, so the outcome is carried only by the cell
        /// and tab colours. The entry for key 0 of levelWarning sets the starting level (0 if
        /// missing), and levelWarning is not written back.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);

                HTKKCMCSheetInfo tcsheet1 = ToKhaiInfo.SheetInfos[1];

                SheetView view0 = winFpSpread.Sheets[0];
                SheetView view1 = winFpSpread.Sheets[1];
               
                // These locals address BH_44, BH_45, BH_51 and BH_52, which are not the BH_48 to
                // BH_57 cells held in the private fields.
                int[] cellId_ct16 = GeneralFunctions.ArrayCellId("BH_44");
                int[] cellId_ct17 = GeneralFunctions.ArrayCellId("BH_45");
                int[] cellId_ct23 = GeneralFunctions.ArrayCellId("BH_51");
                int[] cellId_ct24 = GeneralFunctions.ArrayCellId("BH_52");

                double tongCt16 = ConvertHelpers.ConvertToDouble(view0.Cells[cellId_ct16[1], cellId_ct16[0]].Value);
                double tongCt17 = ConvertHelpers.ConvertToDouble(view0.Cells[cellId_ct17[1], cellId_ct17[0]].Value);
                double tongCt23 = ConvertHelpers.ConvertToDouble(view0.Cells[cellId_ct23[1], cellId_ct23[0]].Value);
                double tongCt24 = ConvertHelpers.ConvertToDouble(view0.Cells[cellId_ct24[1], cellId_ct24[0]].Value);

                // Old marks on the two summed cells are cleared first, so a warning goes away once
                // the values no longer break the limit. For non-yearly periods the marks are only
                // cleared.
                HTKKFile.RemoveValidate(view0, cellId_ct16[1], cellId_ct16[0], false);
                HTKKFile.RemoveValidate(view0, cellId_ct17[1], cellId_ct17[0], false);

                if (PeriodInfo.KieuKy == "Y")
                {
                    if (tcsheet1 != null)
                    {
                        // The warning texts come from fixed cells on the last sheet, at row index
                        // 28 and 27 of column E. The column index is reduced by one to fit the
                        // cell index.
                        string msg16_17 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                        string msg24 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                        string strDateBegin = PeriodInfo.TuNgay;
                        string strDateEnd = PeriodInfo.DenNgay;

                        DateTime fromDate = ConvertHelpers.ConvertToDateTime(strDateBegin, "dd/MM/yyyy");
                        DateTime toDate = ConvertHelpers.ConvertToDateTime(strDateEnd, "dd/MM/yyyy");
                        // This counts months inclusively: month 1 to month 12 of one year gives 0
                        // * 12 + 11 + 1 = 12. The count is 0 only when the end falls in the month
                        // before the start, and it is then forced to 1 so it can be divided by.
                        int countMonth = (toDate.Year - fromDate.Year) * 12 + (toDate.Month - fromDate.Month) + 1;
                        if (countMonth == 0) countMonth = 1;

                        // Periods longer than twelve months are scaled to a twelve-month figure
                        // before the 200,000,000,000 limit is applied. A 15-month total of
                        // 240,000,000,000 becomes 240,000,000,000 / 15 * 12 = 192,000,000,000 and
                        // is not flagged.
                        if (countMonth > 12)
                        {
                            if ((tongCt16 + tongCt17) / countMonth * 12 > 200000000000)
                            {
                                HTKKFile.SetNodeBackGroundPink(view0, cellId_ct16[1], cellId_ct16[0], msg16_17, 0); //Thuyet minh 
                                HTKKFile.SetNodeBackGroundPink(view0, cellId_ct17[1], cellId_ct17[0], msg16_17, 0); //Thuyet minh 
                                level = 2; //Sheet to khai
                            }
                        }
                        else
                        {
                            if (tongCt16 + tongCt17 > 200000000000)
                            {
                                HTKKFile.SetNodeBackGroundPink(view0, cellId_ct16[1], cellId_ct16[0], msg16_17, 0); //Thuyet minh 
                                HTKKFile.SetNodeBackGroundPink(view0, cellId_ct17[1], cellId_ct17[0], msg16_17, 0); //Thuyet minh 
                                level = 2; //Sheet to khai
                            }
                        }

                        // The check against the second sheet runs only when ct24 does not exceed
                        // ct23. Otherwise any earlier mark on ct24 stays as it is.
                        if (tongCt24 <= tongCt23)
                        {
                            HTKKFile.RemoveValidate(view0, cellId_ct24[1], cellId_ct24[0], false);

                            int[] cellId_E_26 = GeneralFunctions.ArrayCellId("E_26");
                            // This is an exact double comparison with cell E_26 of sheet 1, so any
                            // difference gives a yellow mark. A yellow mark raises the level only
                            // to 1 and never lowers a pink 2.
                            double tongCt26Tm = ConvertHelpers.ConvertToDouble(view1.Cells[cellId_E_26[1], cellId_E_26[0]].Value); // Cot 26, thuyet minh nam
                            if (tongCt24 != tongCt26Tm)
                            {
                                HTKKFile.SetNodeBackGroundYellow(view0, cellId_ct24[1], cellId_ct24[0], msg24); //Thuyet minh 
                                if (level != 2) level = 1; //Sheet to khai
                            }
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
                SheetView view = winFpSpread.Sheets[0];
                // This uses the private-field addresses and copies the text of BS_48 into BH_48 on
                // sheet 0.
                string ctieu16Tomtat = view.Cells[CellId_ct16_ma[1], CellId_ct16_ma[0]].Text;
                view.Cells[CellId_ct16[1], CellId_ct16[0]].Text = ctieu16Tomtat;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// These addresses back the properties below, not the same-named locals in the methods
        /// above. Each property parses its address again on every read.
        /// </summary>
        private string cellId_ct16 = "BH_48";
        private string cellId_ct16_ma = "BS_48";
        private string cellId_ct22 = "BH_54";
        private string cellId_ct23 = "BH_55";
        private string cellId_ct24 = "BH_56";
        private string cellId_ct25 = "BH_57";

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
    }
}
