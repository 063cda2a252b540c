/*
 * Drives sheet 0 of a declaration form. AutoBindData_0 fills the period date and the CTDC/LNDC
 * checkbox cells I7 and U7 on a new declaration, then writes caption texts chosen by comparing the
 * period date with a fixed cutoff. ButtonClick_0 keeps I7 and U7 from both being checked.
 * CellChange_0 places a rounding formula in U47 whenever U45 or U46 changes. isValidDuLieuTK calls
 * Validate_0 and returns true. Cell positions come from GeneralFunctions.ArrayCellId as [column,
 * row].
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class DeadlineSheetController
    {
        // Mở tờ khai
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Runs only for a new declaration; a loaded one keeps its saved date and checkbox
                // values. M5 is left untouched when NgayChiaCTLN is empty, while I7 and U7 are
                // always written here.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile == false)
                {
                    #region autobind date vào tờ khai
                    // Ngày Quý này
                    if (!string.IsNullOrEmpty(PeriodInfo.NgayChiaCTLN))
                    {
                        sView.Cells[GeneralFunctions.ArrayCellId("M_5")[1], GeneralFunctions.ArrayCellId("M_5")[0]].Text = PeriodInfo.NgayChiaCTLN;
                    }
                    sView.Cells[GeneralFunctions.ArrayCellId("I_7")[1], GeneralFunctions.ArrayCellId("I_7")[0]].Value = PeriodInfo.CTDC;
                    sView.Cells[GeneralFunctions.ArrayCellId("U_7")[1], GeneralFunctions.ArrayCellId("U_7")[0]].Value = PeriodInfo.LNDC;
                    #endregion
                }
                #region cảnh báo tờ khai bằng dong chu
                // This block runs for loaded declarations too. The test saveDate < date is strict,
                // so a period date equal to the cutoff takes the 0513/0514 branch.
                DateTime date = new DateTime(2020, 12, 05); //05/12/2020
                // The period date must be in dd/MM/yyyy form with three parts. Fewer parts throw
                // IndexOutOfRangeException; an empty or null date leaves the caption unset.
                if (!string.IsNullOrEmpty(PeriodInfo.NgayChiaCTLN))
                {
                // stRes[0] is the day, stRes[1] the month and stRes[2] the year. A non-numeric
                // part becomes 0 through ConvertToInt's default, and a zero month or day makes the
                // DateTime constructor throw ArgumentOutOfRangeException, which is logged and
                // rethrown.
                string[] stRes = PeriodInfo.NgayChiaCTLN.Split('/');
                DateTime saveDate = new DateTime(ConvertHelpers.ConvertToInt(stRes[2], 0), ConvertHelpers.ConvertToInt(stRes[1], 0), ConvertHelpers.ConvertToInt(stRes[0], 0));
                if (saveDate < date)
                {
                    // Only C5 is written in this branch; B52 keeps whatever it already holds.
                    sView.Cells[GeneralFunctions.ArrayCellId("C_5")[1], GeneralFunctions.ArrayCellId("C_5")[0]].Text = HTKKFile.GetMessage("0512");
                }
                else
                {
                    sView.Cells[GeneralFunctions.ArrayCellId("C_5")[1], GeneralFunctions.ArrayCellId("C_5")[0]].Text = HTKKFile.GetMessage("0513");
                    sView.Cells[GeneralFunctions.ArrayCellId("B_52")[1], GeneralFunctions.ArrayCellId("B_52")[0]].Text = HTKKFile.GetMessage("0514");
                }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //Sự kiện Mouse
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                /*Sự việc phát sinh: Khi tích check đồng thời 2 checkbox ở 2 ô khác cột với nhau thì ô tích sau sẽ ăn giá trị ở ô tích trước
                 * Cách giải quyết: 
                 * 1)Trong sự kiện MouseDown của FPSpread: Gắn giá trị Text của 2 ô lại khi giá trị của 2 ô chung nhau là True khi click chuột ở ô khác (FormTK, Sheet0, Ngày 24/05/2016)
                 * 2)Sự kiện CheckChange của FPSpread cũng gặp vấn đề trên
                 */
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;

                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                // The position comes from the active sheet's active cell, but values are read and
                // written on sheet 0; the method's parameters other than winFpSpread are not used.
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                int[] cellCt7 = GeneralFunctions.ArrayCellId("I_7");
                int[] cellCt8 = GeneralFunctions.ArrayCellId("U_7");

                // Checking I7 unchecks U7 and the reverse. Unchecking a box leaves the other
                // unchanged.
                if (iRow == cellCt7[1] && iCol == cellCt7[0])
                {
                    if (ConvertHelpers.ConvertToBool(sViewTK.Cells[cellCt7[1], cellCt7[0]].Value))
                    {
                        sViewTK.Cells[cellCt8[1], cellCt8[0]].Value = false;
                    }
                }
                else if (iRow == cellCt8[1] && iCol == cellCt8[0])
                {
                    if (ConvertHelpers.ConvertToBool(sViewTK.Cells[cellCt8[1], cellCt8[0]].Value))
                    {
                        sViewTK.Cells[cellCt7[1], cellCt7[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        //Sự kiện ChangeCell
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                #region tự tạo công thức tính thuế
                // iRow and iCol are compared after subtracting one, so they arrive one greater
                // than the zero-based indices. If CellId_U45 is {c, r}, an event with iRow r+1 and
                // iCol c+1 matches.
                if (((iRow - 1) == CellId_U45[1] && (iCol - 1) == CellId_U45[0]) || ((iRow - 1) == CellId_U46[1] && (iCol - 1) == CellId_U46[0]))
                {
                    int[] arrCellId = GeneralFunctions.ArrayCellId("U_47");
                    // The formula is rewritten on each matching edit. For example, U45 = 1,000,000
                    // and U46 = 20 gives 200,000, and U45 = 1234 with U46 = 15 gives 185.1, which
                    // rounds to 185.
                    sViewTK.Cells[arrCellId[1], arrCellId[0]].Formula = "ROUND(U45*(U46/100), 0)";
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // The result is true whatever Validate_0 finds.
            return true;
        }

        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, 
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelTK = 0; //0:Level Thong Bao; 1: Level Bo Sung; 2: Level Loi
            // If levelWarning has entries but no key 0, the indexer throws KeyNotFoundException.
            // This happens before the try, so it is not logged here.
            if (levelWarning.Count > 0) levelTK = levelWarning[0];
            FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
            int[] cellCt16 = GeneralFunctions.ArrayCellId("M_3");
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Index
        /// </summary>
        private int[] CellId_U45 { get { return GeneralFunctions.ArrayCellId("U_45"); } }
        /// <summary>
        /// Recomputed on every access. CellChange_0 compares event positions against these two
        /// cells.
        /// </summary>
        private int[] CellId_U46 { get { return GeneralFunctions.ArrayCellId("U_46"); } }
    }
}
