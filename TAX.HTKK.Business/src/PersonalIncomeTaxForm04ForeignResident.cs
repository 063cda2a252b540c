/*
 * Holds form-specific handlers for a spreadsheet declaration form. AutoBindData_0 does no work,
 * and isValidDuLieuTK always returns true. CellChange_0 copies values between fixed cells of sheet
 * 0 when a matching row changes. Validate_1 reads one flag cell on sheet 0 and, when it is false,
 * colours tab 1 pink and shows a modal warning. Each handler logs exceptions through HTKKFile.Log,
 * and isValidDuLieuTK also rethrows them.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxForm04ForeignResident
    {
        /// <summary>
        /// No data is bound, so sView is left as the caller passed it.
        /// </summary>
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

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];

                // The copied value is read from one column left of the index returned for "AD", on
                // the target cell's own row.
                int colHinh1 = HTKKFile.ColumnLettersToIndex("AD");
                // ArrayCellId results are used with [1] as the row and [0] as the column when
                // indexing Cells.
                int[] CellGTDieuChinhTangChiPhi = GeneralFunctions.ArrayCellId("U_96");
                int[] CellLeHoiToChucTaiDC = GeneralFunctions.ArrayCellId("U_97");
                int[] CellGTDieuChinhTangChiPhi_PhuLuc2 = GeneralFunctions.ArrayCellId("U_101");
                int[] CellLeHoiToChucTaiDC_PhuLuc2 = GeneralFunctions.ArrayCellId("U_102");

                // iRow must equal U_96's row index plus one. When it does, U_97's cell takes the
                // value from column colHinh1 - 1 of its own row.
                if (iRow == CellGTDieuChinhTangChiPhi[1]+1)
                {
                    sView.Cells[CellLeHoiToChucTaiDC[1], CellLeHoiToChucTaiDC[0]].Value = sView.Cells[CellLeHoiToChucTaiDC[1], colHinh1 - 1].Value;
                }
                // This is the same rule for the second pair: a change on U_101's row plus one
                // refreshes U_102's cell.
                if (iRow == CellGTDieuChinhTangChiPhi_PhuLuc2[1]+1)
                {
                    sView.Cells[CellLeHoiToChucTaiDC_PhuLuc2[1], CellLeHoiToChucTaiDC_PhuLuc2[0]].Value = sView.Cells[CellLeHoiToChucTaiDC_PhuLuc2[1], colHinh1 - 1].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// No checks run, so the form is always reported valid.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                var CellToChucKinhDoanh = GeneralFunctions.ArrayCellId("C_24");
                var sView = winFpSpread.Sheets[1];
                var sheetInfo = ToKhaiInfo.SheetInfos[1];
                int levelError = 0;
                // TryGetValue leaves levelError at 0 when key 1 is missing.
                levelWarning.TryGetValue(1, out levelError);
                // Without sheet 1 there is nothing to warn about, so tab 1 keeps its colour.
                if (sheetInfo == null)
                    return;
                string checkToChucKinhDoanh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")); // Tổ chức kinh doanh
                // Convert.ToBoolean turns a null cell value into false, so an empty C_24 cell also
                // raises the warning. A value it cannot convert throws, and that exception is only
                // logged.
                bool isToChucKinhDoanh = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[CellToChucKinhDoanh[1], CellToChucKinhDoanh[0]].Value);
                if (isToChucKinhDoanh == false)
                {
                    // The tab is coloured before the modal dialog opens, so the mark is already
                    // visible while the user reads the E_48 message.
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                    frmMessage frmMessage = new frmMessage("3", "Cảnh báo", checkToChucKinhDoanh);
                    frmMessage.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
