/*
 * Drives a form across two sheets. AutoBindData_0 fills and locks header cells from the period
 * info and keeps PeriodInfo.Nam in step with the year in DenNgay. The cell-change, formula and
 * refresh handlers for sheets 1 and 2 all end in the same pair of copies, each moving a column BO
 * value into a fixed cell on the first sheet. Validation only colors the first tab strip entry
 * from the level passed in. Most handlers log exceptions and carry on instead of rethrowing.
 */
using System;
using System.Reflection;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;


using HTKKCore = TAX.HTKK.Utilities.Core.HTKKFile;
using HTKKCMCToKhaiInfo = TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo;
using HTKKCMCTTinChungInfo = TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo;
using HTKKPeriodInfo = TAX.HTKK.Utilities.Entity.HTKKPeriodInfo;
using HTKKHeaderInfo = TAX.HTKK.Utilities.Entity.HTKKHeaderInfo;
using HTKKConfig = TAX.HTKK.Utilities.Core.HTKKConfig;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class ForeignContractorForm89
    {
        /// <summary>
        /// ArrayCellId pairs are indexed with [1] as the row and [0] as the column throughout this
        /// class. Any exception is logged and binding continues.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int[] CellId = null;
                int[] cellId_tuNgay = null;
                int[] cellId_denNgay = null;
                int[] cellId_ngayNopTK = null;

                CellId = GeneralFunctions.ArrayCellId("BL_8");
                cellId_tuNgay = GeneralFunctions.ArrayCellId("BK_8");
                cellId_denNgay = GeneralFunctions.ArrayCellId("AE_9");
                cellId_ngayNopTK = GeneralFunctions.ArrayCellId("AR_9");

                // Markers on these two cells are cleared first. The cells are locked only when
                // LoaiToKhai is "B", and nothing here unlocks them otherwise.
                HTKKCore.RemoveValidate(sView, cellId_denNgay[1], cellId_denNgay[0], false);
                HTKKCore.RemoveValidate(sView, cellId_ngayNopTK[1], cellId_ngayNopTK[0], false);
                
                // TenQuyetToan and MaQuyetToan are written only when MaQuyetToan is non-empty;
                // otherwise both cells keep their current text.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sView.Cells[CellId[1], CellId[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[cellId_tuNgay[1], cellId_tuNgay[0]].Text = PeriodInfo.MaQuyetToan;
                }
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[cellId_denNgay[1], cellId_denNgay[0]].Locked = true;
                    sView.Cells[cellId_ngayNopTK[1], cellId_ngayNopTK[0]].Locked = true;
                }
                // DenNgay is split on '/'. When it has three parts and the third differs from
                // PeriodInfo.Nam, it replaces Nam, so the shared period object changes for later
                // callers. Any other shape leaves Nam as it was.
                string[] year = PeriodInfo.DenNgay.Split('/');
                if (year.Length == 3 && PeriodInfo.Nam != year[2]) { PeriodInfo.Nam = year[2]; }
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name,ex);
            }
        }

        /// <summary>
        /// Neither clear handler holds any logic.
        /// </summary>
        public void ClearData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Has no logic for the first sheet.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, 
            long iRow, long iCol)
        {
        }

        /// <summary>
        /// iCol is compared with ColumnLettersToIndex directly, without the minus 1 used for Cells,
        /// so it is matched in the numbering that method returns. A change in BY recomputes the
        /// first copy, and a change in CJ recomputes the second.
        /// </summary>
        public void CellChange_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, 
            long iRow, long iCol)
        {
            try
            {
                if (iCol == HTKKCore.ColumnLettersToIndex("BY"))
                {
                    tinhGiaTriHDCt4_tk(winFpSpread);
                }
                if (iCol == HTKKCore.ColumnLettersToIndex("CJ")) tinhDoanhThuChuaThueCt4_tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Recomputes both copies unconditionally. UpdateFormula_2, Refresh_1 and Refresh_2 do the
        /// same, and actionType is not read.
        /// </summary>
        public void UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                tinhGiaTriHDCt4_tk(winFpSpread);
                tinhDoanhThuChuaThueCt4_tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                tinhGiaTriHDCt4_tk(winFpSpread);
                tinhDoanhThuChuaThueCt4_tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Works like CellChange_1, but is keyed on columns BI and BX.
        /// </summary>
        public void CellChange_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if (iCol == HTKKCore.ColumnLettersToIndex("BI"))
                {
                    tinhGiaTriHDCt4_tk(winFpSpread);
                }
                if (iCol == HTKKCore.ColumnLettersToIndex("BX")) tinhDoanhThuChuaThueCt4_tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void UpdateFormula_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                tinhGiaTriHDCt4_tk(winFpSpread);
                tinhDoanhThuChuaThueCt4_tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                tinhGiaTriHDCt4_tk(winFpSpread);
                tinhDoanhThuChuaThueCt4_tk(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever checkTKChinh returns, since that method logs its own exceptions.
        /// False appears only when an exception reaches this catch, for example from reading
        /// winFpSpread.Sheets[0].
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Makes no row checks. The tab color comes from levelWarning[0] alone: pink for 2, yellow
        /// for 1, and white otherwise or when the key is missing.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, 
            System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            try
            {
                int tabActive = 0;
                levelWarning.TryGetValue(0, out tabActive);

                if (tabActive == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (tabActive == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKCore.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// These fields are set at construction, so their order in the class does not matter to the
        /// methods that read them. colBO_tk keeps the raw ColumnLettersToIndex value, and the
        /// readers subtract 1 to get the zero-based column.
        /// </summary>
        private int[] cellGiaTriHDCt4_tk = GeneralFunctions.ArrayCellId("AF_34");
        /// <summary>
        /// Copies the current value of column BO on the same row into the cell given by
        /// cellGiaTriHDCt4_tk, always on the first sheet whichever handler calls it. The target
        /// stays stale until a handler runs the copy again.
        /// </summary>
        public void tinhGiaTriHDCt4_tk(FarPoint.Win.Spread.FpSpread winFpSpread)
        {
            SheetView sView = winFpSpread.Sheets[0];
            sView.Cells[cellGiaTriHDCt4_tk[1], cellGiaTriHDCt4_tk[0]].Value =
                sView.Cells[cellGiaTriHDCt4_tk[1], colBO_tk - 1].Value;
        }
        private int[] cellDoanhThuChuaThueCt4_tk = GeneralFunctions.ArrayCellId("AF_35");
        private int colBO_tk = HTKKCore.ColumnLettersToIndex("BO");
        /// <summary>
        /// Does the same copy for the cell in cellDoanhThuChuaThueCt4_tk, reading column BO on that
        /// cell's row.
        /// </summary>
        public void tinhDoanhThuChuaThueCt4_tk(FarPoint.Win.Spread.FpSpread winFpSpread)
        {
            SheetView sView = winFpSpread.Sheets[0];
            sView.Cells[cellDoanhThuChuaThueCt4_tk[1], cellDoanhThuChuaThueCt4_tk[0]].Value =
                sView.Cells[cellDoanhThuChuaThueCt4_tk[1], colBO_tk - 1].Value;
        }
    }
}
