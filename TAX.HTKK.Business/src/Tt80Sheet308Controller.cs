using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Controller for a sheet that takes its date and two options from the filing period on a new
    /// form, and copies a computed value into U_75.
    /// </summary>
    public class Tt80Sheet308Controller
    {
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                /*Cấu hình trước dòng 74 có height là 40*/
                int[] cellCt14 = GeneralFunctions.ArrayCellId("U_75");
                //Đặt value cho ô khi mở tờ khai mới
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // The date cell Q_7 is filled only when the period supplies one; the two
                    // option cells are always set on a new form.
                    if (!string.IsNullOrEmpty(PeriodInfo.NgayChiaCTLN))
                    {
                        sView.Cells[GeneralFunctions.ArrayCellId("Q_7")[1], GeneralFunctions.ArrayCellId("Q_7")[0]].Text = PeriodInfo.NgayChiaCTLN;
                    }
                    sView.Cells[GeneralFunctions.ArrayCellId("I_25")[1], GeneralFunctions.ArrayCellId("I_25")[0]].Value = PeriodInfo.CTDC;
                    sView.Cells[GeneralFunctions.ArrayCellId("U_25")[1], GeneralFunctions.ArrayCellId("U_25")[0]].Value = PeriodInfo.LNDC;
                }
                // The row height is applied on every bind, whether the form is new or loaded.
                GeneralFunctions.SetRowHeight(sView, cellCt14[1] + 1, 40);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, 
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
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

                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                int[] cellCt11 = GeneralFunctions.ArrayCellId("I_25");
                int[] cellCt12 = GeneralFunctions.ArrayCellId("U_25");

                // Ticking either of I_25 or U_25 clears the other; unticking never ticks the
                // other.
                if (iRow == cellCt11[1] && iCol == cellCt11[0])
                {
                    if (ConvertHelpers.ConvertToBool(sViewTK.Cells[cellCt11[1], cellCt11[0]].Value))
                    {
                        sViewTK.Cells[cellCt12[1], cellCt12[0]].Value = false;
                    }
                }
                else if (iRow == cellCt12[1] && iCol == cellCt12[0])
                {
                    if (ConvertHelpers.ConvertToBool(sViewTK.Cells[cellCt12[1], cellCt12[0]].Value))
                    {
                        sViewTK.Cells[cellCt11[1], cellCt11[0]].Value = false;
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
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, 
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                // The event row is one-based, hence the plus one on the zero-based indexes of U_73
                // and U_74.
                if ((iRow == (cellCt12[1] + 1)) || (iRow == (cellCt13[1] + 1)))
                    sViewTK.Cells[cellCt14[1], cellCt14[0]].Value = sViewTK.Cells[cellCt14Formula[1], cellCt14Formula[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Always returns true; any problems only show through the sheet state.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, 
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelTK = 0; //0:Level Thong Bao; 1: Level Bo Sung; 2: Level Loi
            // Only sheet 0's level is read; with no entries the level stays 0.
            if (levelWarning.Count > 0) levelTK = levelWarning[0];
            FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
            try
            {
                /*Do kích thước và lưới của tờ khai nên không truyền 2 method validate bangke và toKhai ở đây*/
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Index
        /// </summary>
        private int[] cellCt12 = GeneralFunctions.ArrayCellId("U_73");
        private int[] cellCt13 = GeneralFunctions.ArrayCellId("U_74");
        private int[] cellCt14 = GeneralFunctions.ArrayCellId("U_75");
        private int[] cellCt14Formula = GeneralFunctions.ArrayCellId("AF_75");
    }
}
