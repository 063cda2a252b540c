using FarPoint.Win.Spread;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Collections.Generic;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class CellRuleSet
    {
        /// <summary>
        /// The PeriodInfo argument is not read here, so the period of the appendix sheets adds
        /// nothing to the checks that run before submission.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            bool flag = true;
            return flag;
        }

        #region Refreshing Data

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            // Each refresh handler follows the same pattern. SetAllPhuLuc runs first so the
            // appendix sheets are in their current state before any totals are read from them. Any
            // exception is logged and swallowed, so the caller never sees it, and every step after
            // the failing one is skipped for this edit.
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // The appendix 03-3a total is recalculated before the main-sheet items below, so
                // C11, C12, C13, D7 and E1 are computed from the updated appendix figure rather
                // than the previous one.
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                // E1 is computed after C11 to C13 and D7 in this call, so it is based on their new
                // values.
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // This is the same sequence as for appendix 03-3a, except that D7 is not
                // recomputed when appendix 03-3b changes.
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_7(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // For appendix 03-3c the recomputed item is line 21 rather than line 16. On the
                // main sheet only C13 and then E1 follow it.
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_9(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // E1 is recalculated after C16 is totalled, so an edit that changes C16 also
                // updates E1 in the same pass.
                TongHopCtC16_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_10(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // B15 is totalled before D2, so when D2 reads the main sheet it sees the new B15.
                TongHopCtB15_TK(winFpSpread.Sheets[0]);
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_11(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // E6 is totalled before E5 is calculated, so E5 sees the new E6.
                TongHopCtE6_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                TinhCtE5_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_12(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_13(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // G4 is computed before G3 here, which is the reverse of the G1 then G2 order used
                // elsewhere.
                TinhCtG4_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG3_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_14(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void RefreshSectionG1G2Alt(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);

                TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_16(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_17(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_18(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_19(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_20(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm tổng hợp các chỉ tiêu của phần tờ khai khi nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="actionType"></param>
        public void Refresh_21(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // C15 is totalled and SetPhuLucND92 runs before the four lock/unlock calls, so the
                // preferential-rate sections B of appendices 03-3a to 03-3d are locked or unlocked
                // against the updated state.
                SetAllPhuLuc(winFpSpread);
                TongHopCtC15_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                SetPhuLucND92(winFpSpread);
                // Each appendix sheet is passed together with the SheetInfos entry at the same
                // index, so the idxPL03_* fields must index both the spreadsheet sheets and
                // _ToKhaiInfo.SheetInfos in the same way.
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region Clear Data

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_1(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        //Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu

        public void ClearData_2(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_3(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_4(FpSpread winFpSpread)
        {
            try
            {
                // A clear handler runs the same recomputation as the matching refresh handler, so
                // the totals drop back to the values of the emptied cells.
                SetAllPhuLuc(winFpSpread);
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_5(FpSpread winFpSpread)
        {
            try
            {
                // The appendix 03-3a total is reset before the main-sheet items that are derived
                // from it, in the same order as Refresh_5.
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_6(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_7(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // Unlike Refresh_7, this clear handler also recomputes C12 before
                // C13 and E1.
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_8(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_9(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtC16_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_10(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtB15_TK(winFpSpread.Sheets[0]);
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_11(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtE6_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                TinhCtE5_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_12(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_13(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCtG4_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG3_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_14(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_15(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // G1 and G2 are recomputed first. The two appendix 01-8C lookup lists are then
                // emptied, so row/key pairs recorded before the clear are not reused for the new
                // data.
                TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                _listKeyAndRowTo_Pl01_8C.Clear();
                _listRowAndKeyOld_Pl01_8C.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_16(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_17(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_18(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_19(FpSpread winFpSpread)
        {

            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_20(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void ClearData_21(FpSpread winFpSpread)
        {
            try
            {

                // The order is the same as in Refresh_21: C15 and
                // SetPhuLucND92 come before the locking step, so the sections end in the state
                // that matches the cleared data.
                SetAllPhuLuc(winFpSpread);
                TongHopCtC15_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        ///Hàm khởi tạo dữ liệu ban đầu của tờ khai khi thao tác clear dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        public static void ClearDataPlaceholder(FpSpread winFpSpread)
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

        #region Check lỗi khi submit

        /// <summary>
        /// Hàm kiểm tra dữ liệu trước khi gửi
        /// </summary>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The checks below write warning colours and messages into cells and tab colours as
            // they run. Their order determines which tab is checked first, but each check only
            // colours its own tab.
            winFpSpread.ResumeLayout();
            // The levelWarning dictionary is read by every check for its own sheet index and is
            // not written back here. The result of the checks is therefore visible only as cell
            // and tab colours, not in the returned value.
            checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            checkPL3_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3A(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3B(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3C(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_3D(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_6(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_8(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_8a(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_8b(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_8c(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_9(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            checkPLND114(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Hàm check lỗi cho tờ khai chính
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="HeaderInfo"></param>
        private void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Warning levels are 0 for none (white tab), 1 for a warning (yellow tab) and 2 for an
            // error (pink tab).
            try
            {
                int levelUpdate = 0;
                // The level already recorded for sheet 0 is the starting point, so earlier
                // warnings are not forgotten. If the key is missing, TryGetValue leaves the level
                // at 0.
                levelWarning.TryGetValue(0, out levelUpdate);

                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetToKhai = ToKhaiInfo.SheetInfos[0];
                // The element at index 1 of the returned cell id is used as the row and the
                // element at index 0 as the column in the calls below.
                int[] ct50 = this.ConvertPathToCellId(sheetToKhai, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE2");
                // A failed E2 check only raises a yellow warning with message E_212. It never
                // downgrades a level that is already 2.
                if (!CheckE2_TK(winFpSpread, ToKhaiInfo.SheetInfos[0]))
                {
                    HTKKFile.SetNodeBackGroundYellow(sheet, ct50[1], ct50[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_212")));
                    if (levelUpdate != 2) levelUpdate = 1;
                }

                HTKKCMCTableInfo table = sheetToKhai.Tables[0];
                int row = table.RowsValues.Count;
                // With one row or none there is nothing to compare, so the duplicate check is
                // skipped.
                if (row > 1)
                {
                    int col = HTKKFile.ColumnLettersToIndex("C");
                    // Column C of the first table must not hold the same tax-exempt income type on
                    // two rows. Any positive result replaces the level carried so far with the
                    // level returned by the check.
                    int result = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sheet, table, col, "Không được chọn trùng loại thu nhập miễn thuế giữa các dòng", false, -1);
                    if (result > 0) levelUpdate = result;
                }
                //tab 0
                if (levelUpdate == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink; else
                    if (levelUpdate == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow; else
                        winFpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// hàm check phụ lục 3-2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        private void checkPL3_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelUpdate = 0;
                // The level starts from the value stored for this appendix's sheet index, and 0
                // when the key is absent.
                levelWarning.TryGetValue(this.idxPL03_2, out levelUpdate);
                SheetView sheet = winFpSpread.Sheets[this.idxPL03_2];
                // A hidden appendix is not checked at all, and its tab colour is left as it was.
                if (sheet.Visible)
                {
                    // These are the row numbers that are checked. For each one, the cell in column
                    // D is compared with the cells in columns H and M of the same row.
                    int[] columns = new int[] { 27, 28, 29, 30, 31, 35, 36, 37, 38, 39 };
                    bool containsValue = false;
                    for (int i = 0; i < columns.Length; i++)
                    {
                        int[] ct_27 = GeneralFunctions.ArrayCellId("D_" + columns[i]);
                        int[] ct_30 = GeneralFunctions.ArrayCellId("H_" + columns[i]);
                        int[] ct_31 = GeneralFunctions.ArrayCellId("M_" + columns[i]);

                        // The old validation mark is removed only from the D cell before it is
                        // re-checked. Marks on the H and M cells are not touched.
                        HTKKFile.RemoveValidate(sheet, ct_27[1], ct_27[0], false);
                        double gtri_27 = ConvertHelpers.ConvertToDouble(sheet.Cells[ct_27[1], ct_27[0]].Value);
                        double gtri_30 = ConvertHelpers.ConvertToDouble(sheet.Cells[ct_30[1], ct_30[0]].Value);
                        double gtri_31 = ConvertHelpers.ConvertToDouble(sheet.Cells[ct_31[1], ct_31[0]].Value);
                        // The D value must be at least H plus M. For example, D = 100, H = 60 and
                        // M = 50 gives 100 < 110, so the D cell turns pink with message E_56 and
                        // the level becomes 2. Empty cells count as 0 through ConvertToDouble.
                        if (gtri_27 < gtri_30 + gtri_31)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, ct_27[1], ct_27[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_56")), 0);
                            levelUpdate = 2;
                        }
                        // One non-zero D value in any listed row is enough to count the appendix
                        // as filled in.
                        if (gtri_27 != 0)
                        {
                            containsValue = true;
                        }
                    }
                    for (int i = 0; i < columns.Length; i++)
                    {
                        // If every listed D cell is zero or empty, each of them is marked pink
                        // with message E_29 and the level becomes 2. This applies even when no
                        // other rule failed.
                        if (!containsValue)
                        {
                            int[] ct_27 = GeneralFunctions.ArrayCellId("D_" + columns[i]);
                            HTKKFile.SetNodeBackGroundPink(sheet, ct_27[1], ct_27[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            levelUpdate = 2;
                        }
                    }

                    // The tab colour reflects the highest level reached, including any level that
                    // was passed in through levelWarning.
                    if (levelUpdate == 2) winFpSpread.TabStrip[this.idxPL03_2].BackColor = Color.Pink; else
                        if (levelUpdate == 1) winFpSpread.TabStrip[this.idxPL03_2].BackColor = Color.Yellow; else
                            winFpSpread.TabStrip[this.idxPL03_2].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
