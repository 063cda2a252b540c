/*
 * Copies one cell on edit and checks one date on the first sheet. An edit in column G between rows
 * 37 and 45 copies cell AO_48 into G_48. Validate_0, called through isValidDuLieuTK, requires cell
 * G_132 to hold a dd/MM/yyyy date no later than now, and shows the outcome as the first tab's
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    public class Tmdn01Nckt250
    {
        #region Fuction logic code
        #region Load Data
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Cell changevalue
        /// <summary>
        /// The edited column is compared with the index returned for G as is, and the row must lie
        /// between 37 and 45 inclusive. For example, an edit at row 45 copies and one at row 46
        /// does not; edits elsewhere leave G_48 unchanged.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int cotMstDlPhatVi = HTKKFile.ColumnLettersToIndex("G");
                int[] tcm = GeneralFunctions.ArrayCellId("G_48");
                int[] mst = GeneralFunctions.ArrayCellId("AO_48");

                int rowStart = 37;
                int rowEnd = 45;

                if (iCol == cotMstDlPhatVi && iRow <= rowEnd && iRow >= rowStart)
                {
                    // G_48 mirrors AO_48 as it stands at the moment of the edit; the edited cell's
                    // own value is not read.
                    sView.Cells[tcm[1], tcm[0]].Value = sView.Cells[mst[1], mst[0]].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        #endregion

        #region Validate Data
        /// <summary>
        /// Returns true whenever Validate_0 finishes, whatever it marked; results show only as cell
        /// marks and the tab colour.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// CellValRule starts from levelWarning[0] when that key is present and from 0 otherwise;
        /// it is only raised to 2 here, and levelWarning is not updated.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                int CellValRule = 0;
                levelWarning.TryGetValue(0, out CellValRule);
               
                int[] ngaylapKHai = GeneralFunctions.ArrayCellId("G_132");
              
                
                string msgMondatorty = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string msgValidTerm_7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));

                // Marks on the date cell are cleared first, so each run starts from an unmarked
                // cell and a valid date needs no separate clearing later.
                HTKKFile.RemoveValidate(sView, ngaylapKHai[1], ngaylapKHai[0], false);
                //Kê khai
                string vNgaylapKHai = sView.Cells[ngaylapKHai[1], ngaylapKHai[0]].Text.Trim();
                if (string.IsNullOrEmpty(vNgaylapKHai))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, ngaylapKHai[1], ngaylapKHai[0], msgMondatorty, 0);
                    CellValRule = 2;
                }
                else
                {
                    // Input must be exactly dd/MM/yyyy. A value that does not parse is flagged.
                    DateTime ngay_lap;
                    // An unparsable date and a future date get the same msgValidTerm_7 message.
                    // The parsed date is midnight, so today passes and only later days are
                    // flagged.
                    if (!DateTime.TryParseExact(vNgaylapKHai, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out ngay_lap))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ngaylapKHai[1], ngaylapKHai[0], msgValidTerm_7, 0);
                        CellValRule = 2;
                    }
                    else if (DateTime.Compare(ngay_lap, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ngaylapKHai[1], ngaylapKHai[0], msgValidTerm_7, 0);
                        CellValRule = 2;
                    }
                   
                }

                // Level 1 can only come from the starting value read from levelWarning.
                if (CellValRule == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (CellValRule == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        #endregion
        #endregion

    }
}
