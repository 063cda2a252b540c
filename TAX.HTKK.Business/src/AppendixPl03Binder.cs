/*
 * Recalculates and checks a tax declaration held in an FpSpread workbook. Each numbered Refresh_
 * and ClearData_ handler first calls SetAllPhuLuc on the whole spread. It then reruns the
 * calculation routines tied to that handler, either on the main sheet at index 0 or on an appendix
 * sheet found through an idxPL03_ index and paired with the _ToKhaiInfo.SheetInfos entry at the
 * same index. Every handler catches and logs its own exceptions through HTKKFile.Log, so a failing
 * step stops the rest of that handler without reaching the caller. isValidDuLieuTK runs the
 * per-sheet checks in a fixed order; the checks mark offending cells pink or yellow with a message
 * and color each sheet's tab by the worst level reached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class AppendixPl03Binder
    {
        /// <summary>
        /// Reads neither argument and returns true, so every period passes this check whatever the
        /// sheet holds.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread
                                       , HTKKPeriodInfo PeriodInfo    
            )
        {
            bool bResult = true;
            return bResult;
        } 

        /// <summary>
        /// Calls SetAllPhuLuc and then recalculates A1 on the main sheet; actionType is not read
        /// here or in any other Refresh_ handler. Refresh_2 and Refresh_3 perform exactly the same
        /// two steps.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]);  
            }
            catch (Exception ex)
            {
                // The exception is logged under the current method's name and swallowed, so the
                // caller cannot tell the refresh failed and any steps after the failing one are
                // skipped.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]);             
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_3(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtA1_TK(winFpSpread.Sheets[0]);        
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates D2 on the main sheet after SetAllPhuLuc; ClearData_4 performs the same
        /// steps, and Refresh_10 ends with the same D2 call.
        /// </summary>
        public void Refresh_4(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtD2_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After SetAllPhuLuc, this handler recalculates the 3a appendix sheet. It then runs C11,
        /// C12, C13, D7 and E1 over the whole spread in that order. ClearData_5 runs the identical
        /// sequence.
        /// </summary>
        public void Refresh_5(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                // The sheet and its SheetInfos entry are both looked up by idxPL03_3a, so the
                // order of sheets in the spread and the order of entries in SheetInfos must agree.
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                TinhCtC11_TK(winFpSpread);
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                // D7 is recalculated only in the 3a handlers; the 3b, 3c and 3d handlers do not
                // call it.
                TinhCtD7_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same sequence as Refresh_5, but for the 3b appendix and without the D7 step; ClearData_6
        /// matches it.
        /// </summary>
        public void Refresh_6(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                TinhCtC11_TK(winFpSpread);
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates the 3c appendix with its SheetInfos entry, then only C13 and E1 over the
        /// whole spread.
        /// </summary>
        public void Refresh_7(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates the 3d appendix, then the main-sheet steps below; ClearData_8 repeats these
        /// steps.
        /// </summary>
        public void Refresh_8(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                // Here E1 is recalculated after C12 and C13, as in the 3a and 3b methods.
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                // C11 is not recalculated for the 3d appendix, unlike the 3a and 3b handlers.
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates the C16 total on the main sheet and then E1; ClearData_9 uses the same two
        /// steps in the same order.
        /// </summary>
        public void Refresh_9(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtC16_TK(winFpSpread.Sheets[0]);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates B15 and then D2 on the main sheet; ClearData_10 matches this order.
        /// </summary>
        public void Refresh_10(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtB15_TK(winFpSpread.Sheets[0]);
                TongHopCtD2_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// E6 is rebuilt before E5, and ClearData_11 keeps the same order.
        /// </summary>
        public void Refresh_11(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtE6_TK(winFpSpread.Sheets[0]);//tinh lai 06
                TinhCtE5_TK(winFpSpread.Sheets[0]);//tinh lai 05
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates G1 and then G2 over the whole spread; ClearData_12 and
        /// RefreshCalculationsG1G2Variant run the same pair.
        /// </summary>
        public void Refresh_12(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCtG1_TK(winFpSpread);
                TinhCtG2_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// G4 is recalculated before G3, and ClearData_13 keeps this order.
        /// </summary>
        public void Refresh_13(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCtG4_TK(winFpSpread);
                TinhCtG3_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only SetAllPhuLuc runs; Refresh_16 to Refresh_20 behave the same way.
        /// </summary>
        public void Refresh_14(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Performs the same steps as Refresh_12, SetAllPhuLuc followed by G1 and G2, and leaves
        /// the _Pl01_8C collections that ClearData_15 empties untouched.
        /// </summary>
        public void RefreshCalculationsG1G2Variant(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);

                TinhCtG1_TK(winFpSpread);
                TinhCtG2_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_16(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void Refresh_17(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_18(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_19(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_20(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Performs SetAllPhuLuc, the C15 total on the main sheet, and SetPhuLucND92 on the whole
        /// spread. It then runs the lock or unlock routine on each of the four appendix sheets 3a,
        /// 3b, 3c and 3d. ClearData_21 repeats this sequence exactly.
        /// </summary>
        public void Refresh_21(FpSpread winFpSpread, int actionType)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtC15_TK(winFpSpread.Sheets[0]);
                SetPhuLucND92(winFpSpread);
                // Each lock step receives one appendix sheet together with the SheetInfos entry at
                // the same index; a throw in any step skips the sheets after it.
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #region Xoa Du lieu
        /// <summary>
        /// ClearData_ handlers carry the same numbers as the Refresh_ handlers but take no
        /// actionType. ClearData_1 to ClearData_3 only call SetAllPhuLuc, whereas Refresh_1 to
        /// Refresh_3 also recalculate A1.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_2(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_3(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates D2 on the main sheet after SetAllPhuLuc, the same steps as Refresh_4.
        /// </summary>
        public void ClearData_4(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtD2_TK(winFpSpread.Sheets[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Uses the same 3a sequence as Refresh_5: the appendix first, then C11, C12, C13, D7 and
        /// E1.
        /// </summary>
        public void ClearData_5(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                TinhCtC11_TK(winFpSpread);
                TinhCtC12_TK(winFpSpread); 
                TinhCtC13_TK(winFpSpread);
                TinhCtD7_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_6(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCt16PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                TinhCtC11_TK(winFpSpread);
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates the 3c appendix, then C12, C13 and E1 over the whole spread.
        /// </summary>
        public void ClearData_7(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCt21PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_8(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                // Clearing 3d recalculates C12 and C13 before E1, as the 3d refresh does.
                TinhCt16PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
                TinhCtC12_TK(winFpSpread);
                TinhCtC13_TK(winFpSpread);
                TinhCtE1_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recalculates C16 on the main sheet, then E1.
        /// </summary>
        public void ClearData_9(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtC16_TK(winFpSpread.Sheets[0]);
                TinhCtE1_TK(winFpSpread);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_10(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtB15_TK(winFpSpread.Sheets[0]);
                TongHopCtD2_TK(winFpSpread.Sheets[0]);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// E6 is rebuilt before E5, as in Refresh_11.
        /// </summary>
        public void ClearData_11(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtE6_TK(winFpSpread.Sheets[0]);//tinh lai 06
                TinhCtE5_TK(winFpSpread.Sheets[0]);//tinh lai 05
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_12(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCtG1_TK(winFpSpread);
                TinhCtG2_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// G4 runs before G3, matching Refresh_13.
        /// </summary>
        public void ClearData_13(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TinhCtG4_TK(winFpSpread);
                TinhCtG3_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_14(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Recalculates G1 and G2, then empties the two _Pl01_8C collections held on this instance,
        /// so later work starts without the keys and rows recorded before the clear.
        /// </summary>
        public void ClearData_15(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);

                TinhCtG1_TK(winFpSpread);
                TinhCtG2_TK(winFpSpread);

                // Clearing happens after G1 and G2 have run, so those two steps still see the old
                // entries; if either of them throws, both collections stay filled.
                _listKeyAndRowTo_Pl01_8C.Clear();
                _listRowAndKeyOld_Pl01_8C.Clear();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_16(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_17(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_18(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ClearData_19(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_20(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ClearData_21(FpSpread winFpSpread)
        {
            try
            {
                this.SetAllPhuLuc(winFpSpread);
                TongHopCtC15_TK(winFpSpread.Sheets[0]);
                SetPhuLucND92(winFpSpread);
                LockUnlockMucBUuDaiCungTinh_PL03_3a(winFpSpread.Sheets[idxPL03_3a], _ToKhaiInfo.SheetInfos[idxPL03_3a]);
                LockUnlockMucBUuDaiCungTinh_PL03_3b(winFpSpread.Sheets[idxPL03_3b], _ToKhaiInfo.SheetInfos[idxPL03_3b]);
                LockUnlockMucBUuDaiCungTinh_PL03_3c(winFpSpread.Sheets[idxPL03_3c], _ToKhaiInfo.SheetInfos[idxPL03_3c]);
                LockUnlockMucBUuDaiCungTinh_PL03_3d(winFpSpread.Sheets[idxPL03_3d], _ToKhaiInfo.SheetInfos[idxPL03_3d]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Static, with an empty try block, so it neither reads nor changes the spread it receives.
        /// </summary>
        public static void ClearDataPlaceholder(FpSpread winFpSpread)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Kiem tra du lieu

        /// <summary>
        /// Kiem tra du dieu kien xuat tep tin khai
        /// </summary>
        /// chỉ cảnh báo đỏ hoặc vàng, ko đưa thông báo lên report thông báo ở màn hình hiện tại
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread
                                       , HTKKCMCToKhaiInfo ToKhaiInfo
                                      , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
                                      , HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            winFpSpread.ResumeLayout();

            // The checks run in a fixed order: the main sheet first, then the appendix sheets,
            // then the ND132 3.1 check and the ND114 check. Each check receives the same
            // levelWarning dictionary.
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
           //phuluc 3.1 nd 132
            checkPL3_1_ND132(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPLND114(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // True is returned whatever the checks found, so callers read the outcome from cell
            // and tab colors rather than from this value.
            return true;
        }

        /// <summary>
        /// Checks the main sheet. When CheckE2_TK fails, cell O_91 is marked yellow with the
        /// message GetMessage gives for E_212, and the tab is then colored by the resulting level.
        /// </summary>
        private void checkTKChinh(FpSpread winFpSpread
                                      , HTKKCMCToKhaiInfo ToKhaiInfo
                                      , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
                                      , HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue leaves level at 0 when key 0 is absent. Any raised level stays in
                // this local and is never written back to levelWarning.
                levelWarning.TryGetValue(0, out level);//0 level chuẩn
                SheetView sheet = winFpSpread.Sheets[0];
                // ArrayCellId yields the column at index 0 and the row at index 1. That is why the
                // FarPoint Cells[row, column] calls below pass [1] before [0].
                int[] cellPeriodType = GeneralFunctions.ArrayCellId("O_91");
                if (!CheckE2_TK(winFpSpread))
                {
                    HTKKFile.SetNodeBackGroundYellow(sheet, cellPeriodType[1], cellPeriodType[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_212")));
                    // A preset level of 2 is kept; otherwise this warning raises the level to 1.
                    if (level != 2)
                        level = 1;
                }
                // The tab color follows the level: 2 gives pink, 1 gives yellow, and anything else
                // gives white.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        /// <summary>
        /// check điều kiện ké htai
        /// </summary>
        private void checkPL3_2(FpSpread winFpSpread
                                      , HTKKCMCToKhaiInfo ToKhaiInfo
                                      , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
                                       , Dictionary<int, int> levelWarning)
        {
            try
            {
                // The level starts from levelWarning at idxPL03_2. A preset 2 therefore keeps the
                // tab pink even when every row passes.
                int level = 0;
                levelWarning.TryGetValue(idxPL03_2, out level);//0 level chuẩn
                SheetView sheet = winFpSpread.Sheets[idxPL03_2];
                // A hidden sheet is skipped entirely, so neither its cells nor its tab color are
                // touched.
                if (sheet.Visible == true)
                {
                    // Only these ten row numbers are checked. Each row's D cell is compared with
                    // the sum of its H and M cells.
                    int[] rowchktouphuongxa = { 27, 28, 29, 30, 31, 35, 36, 37, 38, 39 };
                    bool bchktouphuongxa = false;
                    for (int i = 0; i < rowchktouphuongxa.Length; i++)
                    {
                        int[] cellRow = GeneralFunctions.ArrayCellId("D_" + rowchktouphuongxa[i]);
                        int[] cellTV = GeneralFunctions.ArrayCellId("H_" + rowchktouphuongxa[i]);
                        int[] cellHV = GeneralFunctions.ArrayCellId("M_" + rowchktouphuongxa[i]);
                        // RemoveValidate is called on each D cell before the row is rechecked,
                        // whether or not the row then fails.
                        HTKKFile.RemoveValidate(sheet, cellRow[1], cellRow[0], false);
                        double ggiam = ConvertHelpers.ConvertToDouble(sheet.Cells[cellRow[1], cellRow[0]].Value);
                        double value1 = ConvertHelpers.ConvertToDouble(sheet.Cells[cellTV[1], cellTV[0]].Value);
                        double value2 = ConvertHelpers.ConvertToDouble(sheet.Cells[cellHV[1], cellHV[0]].Value);

                        // A row fails when D is below H plus M. For example, D = 100, H = 60, M =
                        // 50 gives 100 < 110, so the D cell turns pink with the E_56 message,
                        // while D = 110 passes. A row with all three at 0 passes, since 0 < 0 is
                        // false.
                        if (ggiam < value1 + value2)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cellRow[1], cellRow[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_56")), 0);
                            level = 2;
                        }

                        // The flag records whether any of the ten D cells is nonzero; a negative
                        // value also sets it.
                        if (ggiam != 0)
                        {
                            bchktouphuongxa = true;
                        }
                    }

                    // The flag is fixed once the first loop ends, so this loop marks either none
                    // or all ten D cells. If every D is 0, each one is marked pink with the E_29
                    // message and the level becomes 2.
                    for (int i = 0; i < rowchktouphuongxa.Length; i++)
                    {
                        if (!bchktouphuongxa)
                        {
                            int[] cellRow = GeneralFunctions.ArrayCellId("D_" + rowchktouphuongxa[i]);
                            HTKKFile.SetNodeBackGroundPink(sheet, cellRow[1], cellRow[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_29")), 0);
                            level = 2;
                        }
                    }
                    // Pink at level 2, yellow at 1 and white otherwise. Level 1 can only come from
                    // levelWarning here, since this method only ever raises the level to 2.
                    if (level == 2)
                        winFpSpread.TabStrip[idxPL03_2].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1)
                        winFpSpread.TabStrip[idxPL03_2].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[idxPL03_2].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
