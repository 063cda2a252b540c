using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Controller for a sheet that takes its date and two options from the filing period on a new
    /// form, and copies a computed value into U_75.
    /// </summary>
    public class Tt80Sheet251Controller
    {
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                /*Cấu hình trước dòng 74 có height là 40*/
                int[] cellCt14 = GeneralFunctions.ArrayCellId("U_75");
                //Đặt value cho ô khi mở tờ khai mới
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // The date cell Q_7 is filled only when the period supplies one; the two
                    // option cells are set every time for a new form.
                    if (!string.IsNullOrEmpty(PeriodInfo.NgayChiaCTLN))
                    {
                        sView.Cells[GeneralFunctions.ArrayCellId("Q_7")[1], GeneralFunctions.ArrayCellId("Q_7")[0]].Text = PeriodInfo.NgayChiaCTLN;
                    }
                    sView.Cells[GeneralFunctions.ArrayCellId("I_25")[1], GeneralFunctions.ArrayCellId("I_25")[0]].Value = PeriodInfo.CTDC;
                    sView.Cells[GeneralFunctions.ArrayCellId("U_25")[1], GeneralFunctions.ArrayCellId("U_25")[0]].Value = PeriodInfo.LNDC;
                }
                // Row height is set after the prefill on every bind, new or loaded. It targets
                // U_75's row index plus one, per the note above.
                GeneralFunctions.SetRowHeight(sView, cellCt14[1] + 1, 40);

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

                // Uses the active cell of the active sheet, while the writes below always go to
                // sheet 0.
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;

                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                int[] cellCt11 = GeneralFunctions.ArrayCellId("I_25");
                int[] cellCt12 = GeneralFunctions.ArrayCellId("U_25");

                // Ticking I_25 clears U_25 and the reverse, which keeps the two options exclusive.
                // Unticking leaves the other box as it is.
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
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                // The handler's row is compared with the zero-based row index plus one, so it
                // matches the one-based rows 73 and 74.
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
            // Always returns true; validation results only show through the sheet and tab state.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int levelTK = 0; //0:Level Thong Bao; 1: Level Bo Sung; 2: Level Loi
            // Level 0 means notice, 1 means supplement, 2 means error. Only the entry for sheet 0
            // is read, and an empty dictionary keeps 0.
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
