/*
 * Handles a registration sheet. AutoBindData_0 writes PeriodInfo.LanXuatBan, applies the tax
 * office province and district rules and gives I_77 a default from AO_77. CellChange_0 copies
 * AO_161 into P_161 when one of several code cells in column P is edited, and Validate_0 checks
 * the date in M_9. Cell positions come from ArrayCellId as zero-based [column, row] pairs, while
 * the iRow and iCol passed to CellChange_0 are 1-based, hence the + 1 in its comparisons.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// RegistrationSheetHandler
    /// </summary>
    public class RegistrationSheetHandler
    {
        /// <summary>
        /// Province and district name and code cells passed to ThayDoiTinhTheoCQT. The remaining
        /// cell arguments of that call are null.
        /// </summary>
        int[] cellTenTinh = GeneralFunctions.ArrayCellId("G_103");
        int[] cellMaTinh = GeneralFunctions.ArrayCellId("AO_103");
        int[] cellTenHuyen = GeneralFunctions.ArrayCellId("G_105");
        int[] cellMaHuyen = GeneralFunctions.ArrayCellId("AO_105");

        /// <summary>
        /// I_77 receives the AO_77 value only while I_77 is blank.
        /// </summary>
        int[] cellCt11 = GeneralFunctions.ArrayCellId("I_77");
        int[] cellCt11Formular = GeneralFunctions.ArrayCellId("AO_77");

        /// <summary>
        /// AutoBindData_0
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] cellLanDauTimThauTNDN = GeneralFunctions.ArrayCellId("AO_8");
                sView.Cells[cellLanDauTimThauTNDN[1], cellLanDauTimThauTNDN[0]].Value = PeriodInfo.LanXuatBan;

                // Header info is looked up by TTinChung.mst. Its maCQTCapCuc and maCQTNoiNop are
                // then passed to ThayDoiTinhTheoCQT.
                HTKKCMCTTinChungInfo thongtinNNT = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                // Thay doi tinh theo CQT
                GeneralFunctions.ThayDoiTinhTheoCQT(thongtinNNT.maCQTCapCuc, thongtinNNT.maCQTNoiNop, sView, PeriodInfo, cellTenTinh, cellMaTinh, cellTenHuyen, cellMaHuyen, null, null, null, null, null, false);

                // A typed value in I_77 is kept; only blank or whitespace-only text is replaced.
                if (string.IsNullOrEmpty(sView.Cells[cellCt11[1], cellCt11[0]].Text.Trim()))
                    sView.Cells[cellCt11[1], cellCt11[0]].Value = sView.Cells[cellCt11Formular[1], cellCt11Formular[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// CellChange_0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                int[] cellMaKQ = GeneralFunctions.ArrayCellId("P_149");
                int[] cellMaPP = GeneralFunctions.ArrayCellId("P_151");
                int[] cellMaTB = GeneralFunctions.ArrayCellId("P_153");
                int[] cellMaNHS = GeneralFunctions.ArrayCellId("P_155");
                int[] cellMaXL = GeneralFunctions.ArrayCellId("P_159");
                int[] cellMaPhiHD = GeneralFunctions.ArrayCellId("P_161");
                int[] cellGiaHD = GeneralFunctions.ArrayCellId("AO_161");

                // Column and row are tested separately, so any listed column paired with any
                // listed row matches. All five cells are in column P, so this means column P on
                // row 149, 151, 153, 155 or 159. For example, editing P153 gives iRow 153, which
                // equals the zero-based row 152 plus one.
                if (
                    (iCol == cellMaKQ[0] + 1 ||
                    iCol == cellMaPP[0] + 1 ||
                    iCol == cellMaTB[0] + 1 ||
                    iCol == cellMaNHS[0] + 1 ||
                    iCol == cellMaXL[0] + 1) &&
                    (iRow == cellMaKQ[1] + 1 ||
                    iRow == cellMaPP[1] + 1 ||
                    iRow == cellMaTB[1] + 1 ||
                    iRow == cellMaNHS[1] + 1 ||
                    iRow == cellMaXL[1] + 1)
                    )
                {
                    // P_161 takes the AO_161 value as it stands, overwriting what was there.
                    sView.Cells[cellMaPhiHD[1], cellMaPhiHD[0]].Value = sView.Cells[cellGiaHD[1], cellGiaHD[0]].Value;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// isValidDuLieuTK
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Any exception inside Validate_0 is caught there, so this method returns
                // true in practice.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Only the date in M_9 is checked. lv starts from levelWarning[0], or 0 when the key is
        /// absent.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetinfo = ToKhaiInfo.SheetInfos[0];
                int lv = 0;
                levelWarning.TryGetValue(0, out lv);

                // Ngày nhận giấy chứng nhận đăng ký biến động (28)
                int[] cellNgayNhanChungNhan = GeneralFunctions.ArrayCellId("M_9");
                // The text is not trimmed, so whitespace-only text is not treated as empty and
                // goes on to date conversion.
                string txtNgayNhanChungNhan = sView.Cells[cellNgayNhanChungNhan[1], cellNgayNhanChungNhan[0]].Text;
                if (string.IsNullOrEmpty(txtNgayNhanChungNhan))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellNgayNhanChungNhan[1], cellNgayNhanChungNhan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")), 0);
                    lv = 2;
                }
                else
                {
                    // A DateTime.MinValue result is treated as a bad format and flagged with E_47.
                    // A valid date is compared with DateTime.Today, so today passes and only a
                    // later day is flagged with E_48.
                    DateTime ngayNhanGCN = ConvertHelpers.ConvertToDateTime(txtNgayNhanChungNhan, "dd/MM/yyyy");

                    if (ngayNhanGCN == DateTime.MinValue)
                    {
                        // không đúng định dạng ngày
                        HTKKFile.SetNodeBackGroundPink(sView, cellNgayNhanChungNhan[1], cellNgayNhanChungNhan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")), 0);
                        lv = 2;
                    }
                    else if (ngayNhanGCN.CompareTo(DateTime.Today) > 0)
                    {
                        // ngày nhận giấy chứng nhận lại lơn hơn ngày hiện tại => cảnh báo
                        HTKKFile.SetNodeBackGroundPink(sView, cellNgayNhanChungNhan[1], cellNgayNhanChungNhan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")), 0);
                        lv = 2;
                    }
                }
                // Only a raised level is written back to levelWarning[0]. When lv stays 0, the
                // dictionary is left as it was.
                if (lv > 0)
                    levelWarning[0] = lv;

            }
            catch (Exception ex) { HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex); }
        }
    }
}
