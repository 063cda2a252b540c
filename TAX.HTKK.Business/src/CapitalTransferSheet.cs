/*
 * Keeps three tick-box cells on the first sheet (L_5, X_5, T_7) working as a single choice. Each
 * box is paired with an amount cell (U_52, U_53, U_54) that can be edited only while its box is
 * ticked. AutoBindData_0 writes PeriodInfo.MaHSDuAnDT into I_11 and unlocks the amounts of boxes
 * already ticked. ButtonClick_0 handles a click on a box: it clears the other two boxes and their
 * amounts, then resets the locks. isValidDuLieuTK marks all three boxes pink unless exactly one is
 * ticked. Each cell id from GeneralFunctions.ArrayCellId is used with element 1 as the row and
 * element 0 as the column.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class CapitalTransferSheet
    {
        /// <summary>
        /// Cell ids are built once per instance and shared by all three methods, so binding,
        /// clicking and validation address the same cells.
        /// </summary>
        int[] cellMst = GeneralFunctions.ArrayCellId("I_11");
        int[] cellChuyenNhuongVon = GeneralFunctions.ArrayCellId("L_5");
        int[] cellChuyenNhuongMuaCP = GeneralFunctions.ArrayCellId("X_5");
        int[] cellChuyenNhuongQuyenGV = GeneralFunctions.ArrayCellId("T_7");
        int[] cellCt11 = GeneralFunctions.ArrayCellId("U_52");
        int[] cellCt12 = GeneralFunctions.ArrayCellId("U_53");
        int[] cellCt13 = GeneralFunctions.ArrayCellId("U_54");
        HTKKCMCToKhaiInfo _ToKhaiInfo = null;
        /// <summary>
        /// Binding dữ liệu vào Tờ khai
        /// </summary>
        /// <param name="sView">Thông tin Sheet</param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                sView.Cells[this.cellMst[1], this.cellMst[0]].Value = PeriodInfo.MaHSDuAnDT;

                // Convert.ToBoolean turns a null cell value into false, so an empty box counts as
                // unticked.
                bool chuyenNhuongVon = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                bool chuyenNhuongMuaCP = Convert.ToBoolean(sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                bool chuyenNhuongQuyenGV = Convert.ToBoolean(sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);
                // This step only unlocks cells; the amount cells of unticked boxes keep whatever
                // lock state the sheet already has.
                if (chuyenNhuongVon)
                {
                    sView.Cells[cellCt11[1], cellCt11[0]].Locked = false;
                }
                if (chuyenNhuongMuaCP)
                {
                    sView.Cells[cellCt12[1], cellCt12[0]].Locked = false;
                }
                if (chuyenNhuongQuyenGV)
                {
                    sView.Cells[cellCt13[1], cellCt13[0]].Locked = false;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not passed to the caller, so a failure here can leave the
                // sheet partly filled.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Thay đổi giá trị cells
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// Kiểm tra dữ liệu hợp lệ
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="levelWarning">Số báo lỗi của tờ khai</param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int hasError = 0;
                // Starts from the level already stored under key 0, which stays 0 when the key is
                // missing; this method can only raise it to 2.
                levelWarning.TryGetValue(0, out hasError);
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                bool chuyenNhuongVon = Convert.ToBoolean(sheet.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                bool chuyenNhuongMuaCP = Convert.ToBoolean(sheet.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                bool chuyenNhuongQuyenGV = Convert.ToBoolean(sheet.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);

                // The text of row 15, column E of the last sheet becomes the message on each pink
                // mark; ColumnLettersToIndex is reduced by one to give a zero-based column.
                string index = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // Marks from an earlier run are cleared first, so boxes that now pass are no
                // longer pink.
                HTKKFile.RemoveValidate(sheet, cellChuyenNhuongVon[1], cellChuyenNhuongVon[0], false);
                HTKKFile.RemoveValidate(sheet, cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0], false);
                HTKKFile.RemoveValidate(sheet, cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0], false);
                int c = 0;
                if (chuyenNhuongVon) c++;
                if (chuyenNhuongMuaCP) c++;
                if (chuyenNhuongQuyenGV) c++;
                // Example: none ticked gives c = 0 and two ticked gives c = 2, and both are
                // flagged; only c = 1 passes. All three boxes are marked because the error lies in
                // the combination, not in one box.
                if (c != 1)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, cellChuyenNhuongVon[1], cellChuyenNhuongVon[0], index, 0);
                    HTKKFile.SetNodeBackGroundPink(sheet, cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0], index, 0);
                    HTKKFile.SetNodeBackGroundPink(sheet, cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0], index, 0);
                    hasError = 2;
                }

                // Level 2 colours the first tab pink and level 1 colours it yellow; level 1 can
                // only come from the stored value. Any other level gives white.
                if (hasError == 2)
                    sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (hasError == 1)
                    sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sheet.FpSpread.TabStrip[0].BackColor = Color.White;
                // The method returns true whenever it returns at all; errors are reported only
                // through the pink marks and the tab colour.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and then passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Sự kiện button click trên spread
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any other sheet are ignored.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[0];
                    bool chuyenNhuongVon = false;
                    bool chuyenNhuongMuaCP = false;
                    bool chuyenNhuongQuyenGV = false;
                    // Only the clicked box's branch runs, and unticking a box changes neither the
                    // other boxes nor any amount.
                    if (idxRow == cellChuyenNhuongVon[1] && idxCol == cellChuyenNhuongVon[0])
                    {
                        chuyenNhuongVon = Convert.ToBoolean(activeSheet.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                        // Example: ticking L_5 while X_5 is ticked sets X_5 and T_7 to false and
                        // U_53 and U_54 to 0. This keeps an amount from staying on a box that is
                        // no longer chosen.
                        if (chuyenNhuongVon)
                        {
                            activeSheet.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value = false;
                            activeSheet.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value = false;
                            activeSheet.Cells[cellCt12[1], cellCt12[0]].Value = 0;
                            activeSheet.Cells[cellCt13[1], cellCt13[0]].Value = 0;
                        }
                    }
                    else if (idxRow == cellChuyenNhuongMuaCP[1] && idxCol == cellChuyenNhuongMuaCP[0])
                    {
                        chuyenNhuongMuaCP = Convert.ToBoolean(activeSheet.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                        if (chuyenNhuongMuaCP)
                        {
                            activeSheet.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value = false;
                            activeSheet.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value = false;
                            activeSheet.Cells[cellCt11[1], cellCt11[0]].Value = 0;
                            activeSheet.Cells[cellCt13[1], cellCt13[0]].Value = 0;
                        }
                    }
                    else if (idxRow == cellChuyenNhuongQuyenGV[1] && idxCol == cellChuyenNhuongQuyenGV[0])
                    {
                        chuyenNhuongQuyenGV = Convert.ToBoolean(activeSheet.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);
                        if (chuyenNhuongQuyenGV)
                        {
                            activeSheet.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value = false;
                            activeSheet.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value = false;
                            activeSheet.Cells[cellCt11[1], cellCt11[0]].Value = 0;
                            activeSheet.Cells[cellCt12[1], cellCt12[0]].Value = 0;
                        }
                    }
                    // All three boxes are read again because the branch above may have changed
                    // them.
                    chuyenNhuongVon = Convert.ToBoolean(activeSheet.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                    chuyenNhuongMuaCP = Convert.ToBoolean(activeSheet.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                    chuyenNhuongQuyenGV = Convert.ToBoolean(activeSheet.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);

                    // All three amounts are locked first and only the ticked ones are unlocked.
                    // After any click, an unticked box's amount is therefore locked, though its
                    // value is kept.
                    activeSheet.Cells[cellCt11[1], cellCt11[0]].Locked = true;
                    activeSheet.Cells[cellCt12[1], cellCt12[0]].Locked = true;
                    activeSheet.Cells[cellCt13[1], cellCt13[0]].Locked = true;
                    if (chuyenNhuongVon)
                    {
                        activeSheet.Cells[cellCt11[1], cellCt11[0]].Locked = false;
                    }
                    if (chuyenNhuongMuaCP)
                    {
                        activeSheet.Cells[cellCt12[1], cellCt12[0]].Locked = false;
                    }
                    if (chuyenNhuongQuyenGV)
                    {
                        activeSheet.Cells[cellCt13[1], cellCt13[0]].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
