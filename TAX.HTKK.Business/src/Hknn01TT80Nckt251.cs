/*
 * Handles the form's spreadsheet after load, after an edit, during the check and after an XML
 * import. Validation runs the main-sheet check, then decides pass or fail only by whether the
 * first tab is coloured Pink, so a rule meant to block the form must mark that tab. After an XML
 * import, the rate codes in two source columns of each data row are turned into display rates in
 * two other columns. Failures in the edit, check and import handlers are logged and rethrown,
 * while the binding hook only logs them.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using System.Drawing;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class Hknn01TT80Nckt251
    {
        #region Properties


        #endregion

        #region Method
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
            HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            throw ex;
            }

        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // Only Pink fails, so a first tab left Yellow or White passes.
            if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                return false;
            return true;
        }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                // The start row and the column indexes below are each reduced by one before they
                // index Cells, which is zero-based.
                int iRow = tInfo.Location.DataLocationTemplateRowStart - 1;
                int a2 = HTKKFile.ColumnLettersToIndex("BY") - 1;
                int c1 = HTKKFile.ColumnLettersToIndex("AN") - 1;
                int e2 = HTKKFile.ColumnLettersToIndex("BZ") - 1;
                int e1 = HTKKFile.ColumnLettersToIndex("BD") - 1;
                // Runs one pass per imported row value, and assumes those rows sit one after
                // another from the template start row.
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    
                    object dbThueSuat = sView.Cells[iRow + i, a2].Value;
                    string temp = ConvertHelpers.ConvertToString(dbThueSuat);
                    // Dots become commas before the lookup, so a rate whose string is 0.05 is
                    // looked up as 0,05 in the DC_96 list.
                    temp = temp.Replace('.', ',');
                    sView.Cells[iRow + i, c1].Text = GeneralFunctions.getThuSuatByMa(temp, "DC_96");

                    object dbThueSuat1 = sView.Cells[iRow + i, e2].Value;
                    string temp1 = ConvertHelpers.ConvertToString(dbThueSuat1);
                    temp1 = temp1.Replace('.', ',');
                    // Applies the same conversion to the second column pair, using the DC_97 list.
                    sView.Cells[iRow + i, e1].Text = GeneralFunctions.getThuSuatByMa(temp1, "DC_97");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
