using System;
using System.Collections.Generic;
using System.Drawing;

using System.Windows.Forms;
using System.Reflection;
using System.Linq.Expressions;


using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Common;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    public partial class SynevelCellPredicateCache
    {
        /// <summary>
        /// Validate thời kỳ của các Phụ Lục
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            // NOTE: Thay đổi từ PeriodInfo thì các phụ lục chưa tính toán lại, tịnh tiến đặt bên trong refresh
            bool isChange = true;


            // The result is always true, so callers always treat the period as changed and
            // recalculate the appendices on refresh.
            return isChange;
        }

        /// <summary>
        /// làm mới dữ liệu từng phụ lục của tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsA1First(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // Every refresh and clear handler first re-reads all appendices through
                // SetAllPhuLuc, so the totals computed next work from current appendix data.
                SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]); // Tự động tổng hợp Tổng DT bán hàng và Cung cấp DV trên Tờ khai từ Phụ lục 3-2
            }
            catch (Exception ex)
            {
                // Any failure is logged under the method name and swallowed, so a partial
                // recalculation can leave some totals stale without the user being told.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsA1Second(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]); // Tự động tổng hợp Tổng DT bán hàng và Cung cấp DV trên Tờ khai từ Phụ lục 3-2
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsA1Third(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]); // Tự động tổng hợp Tổng DT bán hàng và Cung cấp DV trên Tờ khai từ Phụ lục 3-2
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsD2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtD2_TK(winFpSpread.Sheets[0],_ToKhaiInfo.SheetInfos[0]); // Tự động tổng hợp Tổng số lao động từ Phụ lục 07-2.
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshScheduleA3a(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // Column 16 of appendix 03-3A must be recomputed before the C11, C12 and C13
                // totals, because those totals are built from the appendix.
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);// Tính toán cột 16 PL 03-3A
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính giá trị Miễn thuế của Tờ Khai 03-TNDN theo Phụ lục miễn thuế
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính giá trị ưu đãi của Tờ Khai 03-TNDN theo Phụ lục ưu đãi miễn thuế
                // D7 is recalculated only for appendix 03-3A, not for 03-3B, 03-3C or 03-3D.
                TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                // E1 runs last because it depends on the C and D values just recalculated.
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshScheduleA3b(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);// Tính toán cột 16 PL 03-3B
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính giá trị Miễn thuế của Tờ Khai 03-TNDN theo Phụ lục miễn thuế
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính giá trị ưu đãi của Tờ Khai 03-TNDN theo Phụ lục ưu đãi miễn thuế
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshScheduleA3c(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // Appendix 03-3C is totalled in column 21 rather than column 16, unlike the other
                // 03-3 appendices.
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);// Tính toán cột 21 PL 03-3C
                // On refresh only C13 is recomputed from 03-3C, while the matching clear handler
                // also recomputes C12.
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshScheduleA3d(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);// Tính toán cột 16 PL 03-3d
                // Here E1 runs after C12 and C13, as in the other 03-3 refresh handlers, so it
                // is computed from the current C12 and C13 values.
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsC16(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                
                // C16 is rebuilt from its appendix before E1, which reads it.
                TongHopCtC16_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);      
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsB15(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtB15_TK(winFpSpread.Sheets[0]);
                // B15 is totalled first, then D2 is recalculated from appendix 07-2.
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]); // Tự động tổng hợp Tổng số lao động từ Phụ lục 07-2.
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsE6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtE6_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                // E5 is computed after E6 is re-totalled, since it depends on E6.
                TinhCtE5_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsG1G2(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsG3G4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // G4 is computed before G3, the reverse of the G1 then G2 order, so G3 sees the
                // updated G4.
                TinhCtG4_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG3_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshPhuLucOnly(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsG1G2Again(FpSpread winFpSpread, int actionType)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);

                TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính tổng tổng chi phí được trừ
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshPhuLucOnlyB(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshPhuLucOnlyC(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshPhuLucOnlyD(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshPhuLucOnlyE(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshPhuLucOnlyF(FpSpread winFpSpread, int actionType)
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
        /// Làm mới dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void RefreshTotalsC15AndLocks(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // C15 is totalled before the ND92 appendix is set and the 03-3A to 03-3D section B
                // cells are locked or unlocked.
                SetAllPhuLuc(winFpSpread);
                TongHopCtC15_TK(winFpSpread.Sheets[0],_ToKhaiInfo.SheetInfos[0]);
                #region PLND92
                    // The ND92 appendix state must be set before the lock and unlock calls that
                    // follow.
                    SetPhuLucND92(winFpSpread);
                    // The same lock rule is applied to each of the four 03-3 appendices in turn;
                    // each call uses its own sheet index.
                    LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                    LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                    LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                    LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// xoá dữ liệu từng phụ lục của tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnly(FpSpread winFpSpread)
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
        /// xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlySecond(FpSpread winFpSpread)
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
        /// xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyThird(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsD2(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]); // Tự động tổng hợp Tổng số lao động từ Phụ lục 07-2.

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearScheduleA3a(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // Clearing 03-3A repeats the same recomputation chain as refreshing it, so
                // dependent totals drop to the cleared values.
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);// Tính lại cột 16 PL 03-3A
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính lại giá trị Miễn thuế của Tờ Khai 03-TNDN theo Phụ lục miễn thuế
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính lại giá trị ưu đãi của Tờ Khai 03-TNDN theo Phụ lục ưu đãi miễn thuế
                TinhCtD7_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearScheduleA3b(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);// Tính lại cột 16 PL 03-3B
                TinhCtC11_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtC12_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính lại giá trị Miễn thuế của Tờ Khai 03-TNDN theo Phụ lục miễn thuế
                TinhCtC13_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính lại giá trị ưu đãi của Tờ Khai 03-TNDN theo Phụ lục ưu đãi miễn thuế
                TinhCtE1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearScheduleA3c(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // Unlike the refresh path, clearing 03-3C also recomputes C12.
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);// Tính lại cột 21 PL 03-3C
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearScheduleA3d(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                // Clearing 03-3D recomputes E1 after C12 and C13, as the refresh path does.
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);// Tính lại cột 16 PL 03-3d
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsC16(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsB15(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtB15_TK(winFpSpread.Sheets[0]);
                TongHopCtD2_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]); // Tự động tổng hợp Tổng số lao động từ Phụ lục 07-2.
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsE6(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsG1G2(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsG3G4(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyG(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsG1G2AndLists(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TinhCtG1_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]);
                TinhCtG2_TK(winFpSpread, _ToKhaiInfo.SheetInfos[0]); // Tính tổng tổng chi phí được trừ
                // Both row and key maps for appendix 01-8C are emptied after the G totals, so no
                // stale row mapping remains after a clear.
                _listKeyAndRowTo_Pl01_8C.Clear();
                _listRowAndKeyOld_Pl01_8C.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyH(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyI(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyJ(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyK(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearPhuLucOnlyL(FpSpread winFpSpread)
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
        /// Xoá dữ liệu từng phụ lục của Tờ khai 03-TT80NĐ-CP
        /// </summary>
        /// <param name="winFpSpread">FpSpread chứa toàn bộ dữ liệu form</param>
        public void ClearTotalsC15AndLocks(FpSpread winFpSpread)
        {
            try
            {
                SetAllPhuLuc(winFpSpread);
                TongHopCtC15_TK(winFpSpread.Sheets[0], _ToKhaiInfo.SheetInfos[0]);
                #region PLND92
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// This handler does nothing and exists only so that callers can use it when no
        /// recalculation is needed.
        /// </summary>
        public static void ClearNothing(FpSpread winFpSpread)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validate dữ liệu trong tờ khai
        /// </summary>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns>true: Không có lỗi - false :Có lỗi</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Layout is resumed before the checks so that the cell highlights and tab colours set
            // below are painted.
            winFpSpread.ResumeLayout();
            // Each check colours its own sheet and tab independently, so the order affects only
            // the sequence of log entries when one of them fails.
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
            // The result is always true; errors are reported only through cell highlights and tab
            // colours, not through the return value.
            return true;
        }

        /// <summary>
        /// check form 03-TT80NĐ-CP
        /// </summary>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        private void checkTKChinh(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception, for example a missing sheet index, is logged and ends the check
            // without colouring the tab.
            try
            {
                #region variable
                // Severity levels are 0 for none, 1 for yellow warning and 2 for pink error, and
                // they drive the tab colour at the end.
                int levelTabID = 0;
                // If the dictionary has no entry for the main declaration, TryGetValue leaves the
                // level at 0, meaning no prior warning.
                levelWarning.TryGetValue((int)ToKhaiCapSDEnum.TKChinh, out levelTabID);

                FarPoint.Win.Spread.SheetView sv = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];

                int[] idx = new int[0];

                #endregion

                #region 1. Bang CTieuTKhaiChinh

                // The cell id comes back as column then row, which is why every cell access below
                // indexes with [1] first and [0] second.
                idx = ConvertPathToCellId(sheet, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctE2");

                if (!CheckE2_TK(winFpSpread, ToKhaiInfo.SheetInfos[0]))
                {
                    HTKKFile.SetNodeBackGroundYellow(sv, idx[1], idx[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_212")));

                    // A yellow warning raises the level to 1 only when the tab is not already
                    // pink, so severity never drops from 2 back to 1.
                    if (levelTabID != 2) levelTabID = 1;
                }
                #endregion

                #region 2. HSoBienLaiNop

                HTKKCMCTableInfo table1 = sheet.Tables[0];
                //Sheet "HSoBienLaiNop"
                if (table1.RowsValues.Count > 1)
                {
                    //cột Loại tài liệu
                    int index = HTKKFile.ColumnLettersToIndex("C");
                    int level = GeneralFunctions.checkTrungGiaTri1CotTrongBang(sv, table1, index, "Không được chọn trùng loại thu nhập miễn thuế giữa các dòng", false);
                    // The duplicate check overwrites the level whenever it returns a positive
                    // value, so unlike the yellow rule above, a level of 1 here can replace an
                    // earlier 2.
                    if (level > 0) levelTabID = level;
                }
                #endregion

                #region 3. Thong ke thue tndn va thong ke tndn ua dai mien thue

                FarPoint.Win.Spread.SheetView svPL23 = winFpSpread.Sheets[idxPL03_2];
                HTKKCMCSheetInfo sheetInfoPL23 = ToKhaiInfo.SheetInfos[idxPL03_2];

                int[] exist019 = GeneralFunctions.ArrayCellId("O_53");
                int[] notExist019 = GeneralFunctions.ArrayCellId("O_54");

                double v191ctiet = Convert.ToDouble(sv.Cells[exist019[1], exist019[0]].Value);
                double v192ctiet = Convert.ToDouble(sv.Cells[notExist019[1], notExist019[0]].Value);

                // The caps on C3a and C3b from appendix 03-2 apply only when the O_53 value
                // exceeds the O_54 value and the appendix sheet info exists; with equal values,
                // including both empty, no cap check runs.
                if (sheetInfoPL23 != null && v191ctiet > v192ctiet)
                {
                    int[] ctC3a = ConvertPathToCellId(sheet, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3a");
                    int[] c3aMax = GeneralFunctions.ArrayCellId("M_33");

                    double max3a = Convert.ToDouble(svPL23.Cells[c3aMax[1], c3aMax[0]].Value);
                    double ctC3a01 = Convert.ToDouble(sv.Cells[ctC3a[1], ctC3a[0]].Value);

                    // C3a may not exceed the value in M_33 of appendix 03-2; for example 150
                    // against a cap of 100 marks C3a pink with message E_227, while exactly 100
                    // passes.
                    if (ctC3a01 > max3a)
                    {
                        HTKKFile.SetNodeBackGroundPink(sv, ctC3a[1], ctC3a[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_227")));
                        // Pink is the highest severity and is set outright, so later yellow-level
                        // checks cannot lower it.
                        levelTabID = 2;
                    }

                    int[] ctC3b = ConvertPathToCellId(sheet, "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ctC3b");
                    int[] c3bMax = GeneralFunctions.ArrayCellId("M_41");

                    double max3b = Convert.ToDouble(svPL23.Cells[c3bMax[1], c3bMax[0]].Value);
                    double ctC3b02 = Convert.ToDouble(sv.Cells[ctC3b[1], ctC3b[0]].Value);

                    // C3b is capped by M_41 of appendix 03-2 in the same way as C3a, using message
                    // E_228.
                    if (ctC3b02 > max3b)
                    {
                        HTKKFile.SetNodeBackGroundPink(sv, ctC3b[1], ctC3b[0], HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_228")));
                        levelTabID = 2;
                    }
                }

                //đổi màu tabpage
                if (levelTabID == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelTabID == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
