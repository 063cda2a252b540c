/*
 * Handler set for a second sheet that has the same method signatures as GroupMemberTaxSheet01 but
 * does much less. Only AutoBindData_0 writes data, placing a fixed receiving-office name and code
 * in the cells named by the F_82 and BI_82 ids; the other handlers are empty apart from logging.
 * Validation runs no cell checks and only turns the stored warning level into a tab colour,
 * reporting failure when that colour is pink.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Newtonsoft.Json;

using System.Reflection;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

using System.Data.OleDb;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class GroupMemberTaxSheet03
    {
        #region KEKHAI_TOKHAI_ChiTiet

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; //sheet 1

                //Sheet view
                SheetView sView = winFpSpread.Sheets[0];

                //Bind default data
                sView.Cells[cellTenKinhGui[1], cellTenKinhGui[0]].Text = "Chi cục Thuế doanh nghiệp lớn";
                // Indexes are [row, column], taken from arrays stored as [column, row]. Unlike
                // sheet 01, no taxpayer data, button or locks are set up here.
                sView.Cells[cellMaKinhGui[1], cellMaKinhGui[0]].Text = "82500";

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        
        /// <summary>
        /// Edits trigger nothing, not even the lock check that sheet 01 runs.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Fails only when levelWarning[0] is 2, because checkTKChinh here has no checks of its own
        /// and only maps that level to pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // ve mau so hoac ve ma so thue hoac ky quyet toan/
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                return false;
            return true;
        }


        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // A missing key 0 leaves levelErr at 0 and the tab white; level 1 gives yellow,
                // which isValidDuLieuTK still accepts.
                int levelErr = 0;
                levelWarning.TryGetValue(0, out levelErr);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                //Chuyen ve mau cho ToTabStripColor
                if (levelErr == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Các nút xử lý trong tờ khai

        /// <summary>
        /// Empty, so an Excel import leaves this sheet as loaded.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        #endregion


        #region SUKIENNUTBAM
        /// <summary>
        /// Clicks on this sheet do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion

        #region "Cell View format"
        /// <summary>
        /// Uses ids F_82 and BI_82 instead of sheet 01's F_74 and BI_74, so each sheet keeps its
        /// own copy; resolved once when the object is constructed.
        /// </summary>
        int[] cellTenKinhGui = GeneralFunctions.ArrayCellId("F_82"); //Formula = Tên Cục Thuế nhận hồ sơ
        int[] cellMaKinhGui = GeneralFunctions.ArrayCellId("BI_82"); //Formula = Mã Cục Thuế nhận hồ sơ

        
        #endregion

    }
}
