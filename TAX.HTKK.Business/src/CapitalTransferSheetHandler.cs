/*
 * Drives one sheet that has three main checkboxes (L5, L9 and X9) which exclude each other, two
 * sub-options under L5 (X5 and X7), and one amount cell for each main box (U52, U53 and U54).
 * AutoBindData_0 prepares the sheet when data is bound. ButtonClick_0 keeps the boxes and amount
 * cells consistent as the user clicks. isValidDuLieuTK marks broken combinations pink and colours
 * the first tab. All three methods address cells through the same int[] fields, using element 1 as
 * the row and element 0 as the column.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class CapitalTransferSheetHandler
    {
        /// <summary>
        /// Every access below passes [1] as the row and [0] as the column, so swapping them would
        /// address a different cell.
        /// </summary>
        int[] cellMst = GeneralFunctions.ArrayCellId("I_13");

        /// <summary>
        /// L5 owns the two sub-options X5 and X7; L9 and X9 are the other two main options.
        /// </summary>
        int[] cellChuyenNhuongVon = GeneralFunctions.ArrayCellId("L_5");
        int[] cellChuyenNhuongVonThoaThuan = GeneralFunctions.ArrayCellId("X_5");
        int[] cellChuyenNhuongVonKhac = GeneralFunctions.ArrayCellId("X_7");
        int[] cellChuyenNhuongMuaCP = GeneralFunctions.ArrayCellId("L_9");
        int[] cellChuyenNhuongQuyenGV = GeneralFunctions.ArrayCellId("X_9");
        /// <summary>
        /// The amount cells map one-to-one to the main boxes: U52 to L5, U53 to L9 and U54 to X9.
        /// Each is made editable only while its box is ticked.
        /// </summary>
        int[] cellCt09 = GeneralFunctions.ArrayCellId("U_52");
        int[] cellCt10 = GeneralFunctions.ArrayCellId("U_53");
        int[] cellCt11 = GeneralFunctions.ArrayCellId("U_54");

        HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// <summary>
        /// Copies PeriodInfo.MaHSDuAnDT into I13, applies the L5 rule, unlocks the amount cell of
        /// each ticked main box, and for LoaiToKhai "B" locks all five checkboxes. It never locks
        /// an amount cell itself. Errors are logged and swallowed, so a failed bind can leave the
        /// sheet partly updated without the caller knowing.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                sView.Cells[cellMst[1], cellMst[0]].Value = PeriodInfo.MaHSDuAnDT;
                // When L5 is ticked, L9 and X9 are cleared, so L5 wins over them if loaded data
                // has several main boxes ticked.
                bool checkChuyenNhuongVon = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                if (checkChuyenNhuongVon)
                {
                    sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value = false;
                    sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value = false;
                    sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Locked = false;
                    sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Locked = false;
                }
                // These reads come after the clearing above, so with L5 ticked both are false and
                // only U52 gets unlocked.
                bool checkChuyenNhuongMuaCP = Convert.ToBoolean(sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                bool checkChuyenNhuongQuyenGV = Convert.ToBoolean(sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);
                if (checkChuyenNhuongVon)
                {
                    sView.Cells[cellCt09[1], cellCt09[0]].Locked = false;
                }
                if (checkChuyenNhuongMuaCP)
                {
                    sView.Cells[cellCt10[1], cellCt10[0]].Locked = false;
                }
                if (checkChuyenNhuongQuyenGV)
                {
                    sView.Cells[cellCt11[1], cellCt11[0]].Locked = false;
                }
                // This runs last, so X5 and X7, unlocked above when L5 is ticked, end up locked
                // again; the amount cells keep the state set above.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Locked = true;
                    sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Locked = true;
                    sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Locked = true;
                    sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Locked = true;
                    sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Intentionally empty. Checkbox reactions are handled in ButtonClick_0.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {

        }

        /// <summary>
        /// Checks the checkbox rules on sheet 0 and shows the outcome through pink cell marks and
        /// the colour of the first tab. It returns true whenever no exception occurs, so callers
        /// learn about failed rules only from the sheet. Exceptions are logged and rethrown.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The starting level is the value stored under key 0 of levelWarning, or 0 when
                // that key is missing, because TryGetValue writes the default on a miss. The level
                // is kept only in this local.
                int iBackgroudLevelWarning = 0;
                levelWarning.TryGetValue(iBackgroudLevelWarning, out iBackgroudLevelWarning);

                SheetView sheetView = winFpSpread.Sheets[0];

                bool checkChuyenNhuongVon = Convert.ToBoolean(sheetView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                bool checkChuyenNhuongMuaCP = Convert.ToBoolean(sheetView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                bool checkChuyenNhuongQuyenGV = Convert.ToBoolean(sheetView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);
                bool checkChuyenNhuongVonThoaThuan = Convert.ToBoolean(sheetView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value);
                bool checkChuyenNhuongVonKhac = Convert.ToBoolean(sheetView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value);
                // The texts passed to SetNodeBackGroundPink are read from the last sheet in column
                // E (one less than ColumnLettersToIndex returns), at zero-based rows 15 and 17.
                // The first goes with the main-box rule and the second with the sub-option rule.
                string nodeNameOther1Level = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string nodeNameOther1Level2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // All five checkboxes pass through RemoveValidate before any rule is tested and
                // before any SetNodeBackGroundPink call below.
                HTKKFile.RemoveValidate(sheetView, cellChuyenNhuongVon[1], cellChuyenNhuongVon[0], false);
                HTKKFile.RemoveValidate(sheetView, cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0], false);
                HTKKFile.RemoveValidate(sheetView, cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0], false);
                HTKKFile.RemoveValidate(sheetView, cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0], false);
                HTKKFile.RemoveValidate(sheetView, cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0], false);

                if (checkChuyenNhuongVon)
                {
                    // True when X5 and X7 are both ticked or both unticked, so the pair must hold
                    // exactly one tick. For example, X5 ticked and X7 unticked gives (true &&
                    // true), negated to false, so no mark; both ticked gives (false && true),
                    // negated to true. This rule applies only while L5 is ticked.
                    if (!((!checkChuyenNhuongVonThoaThuan || !checkChuyenNhuongVonKhac) && (checkChuyenNhuongVonThoaThuan || checkChuyenNhuongVonKhac)))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0], nodeNameOther1Level2, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0], nodeNameOther1Level2, 0);
                        iBackgroudLevelWarning = 2;
                    }
                }

                // Counts the ticked main boxes. Zero, two or three ticks mark all three boxes
                // pink, so exactly one must be ticked.
                int check = 0;
                if (checkChuyenNhuongVon) check++;
                if (checkChuyenNhuongMuaCP) check++;
                if (checkChuyenNhuongQuyenGV) check++;
                if (check != 1)
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellChuyenNhuongVon[1], cellChuyenNhuongVon[0], nodeNameOther1Level, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0], nodeNameOther1Level, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0], nodeNameOther1Level, 0);
                    iBackgroudLevelWarning = 2;
                }

                // Level 2 turns the first tab pink, 1 yellow and anything else white. Level 1 can
                // only come from levelWarning, since this method sets only 2.
                if (iBackgroudLevelWarning == 2) sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iBackgroudLevelWarning == 1) sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sheetView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // `throw ex` resets the stack trace to this line. Unlike AutoBindData_0, the error
                // is passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click at (idxRow, idxCol) and ignores clicks while a sheet other than 0 is
        /// active. The first chain reacts to L5, L9 or X9, the two blocks after it keep X5 and X7
        /// opposite, and the tail sets the lock of every amount cell from the three main boxes.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    bool checkChuyenNhuongVon = false;
                    bool checkChuyenNhuongMuaCP = false;
                    bool checkChuyenNhuongQuyenGV = false;

                    // Ticking L5 clears L9 and X9, opens X5 and X7, and zeroes U53 and U54.
                    // Unticking L5 clears and locks X5 and X7 but leaves the value in U52 as it
                    // is.
                    if (idxRow == cellChuyenNhuongVon[1] && idxCol == cellChuyenNhuongVon[0])
                    {
                        checkChuyenNhuongVon = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                        if (checkChuyenNhuongVon)
                        {
                            sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value = false;
                            sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Locked = false;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Locked = false;
                            sView.Cells[cellCt10[1], cellCt10[0]].Value = 0;
                            sView.Cells[cellCt11[1], cellCt11[0]].Value = 0;
                        }
                        else
                        {
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Locked = true;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Locked = true;
                        }
                    }

                    else if (idxRow == cellChuyenNhuongMuaCP[1] && idxCol == cellChuyenNhuongMuaCP[0])
                    {
                        // Ticking L9, like ticking X9 in the next branch, clears the other two
                        // main boxes and both sub-options, locks the sub-options and zeroes the
                        // other two amount cells. Unticking either does nothing here, so all three
                        // main boxes can end up unticked, which isValidDuLieuTK then flags.
                        checkChuyenNhuongMuaCP = Convert.ToBoolean(sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                        if (checkChuyenNhuongMuaCP)
                        {
                            sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Locked = true;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Locked = true;
                            sView.Cells[cellCt09[1], cellCt09[0]].Value = 0;
                            sView.Cells[cellCt11[1], cellCt11[0]].Value = 0;
                        }
                    }

                    else if (idxRow == cellChuyenNhuongQuyenGV[1] && idxCol == cellChuyenNhuongQuyenGV[0])
                    {
                        checkChuyenNhuongQuyenGV = Convert.ToBoolean(sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);
                        if (checkChuyenNhuongQuyenGV)
                        {
                            sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value = false;
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Locked = true;
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Locked = true;
                            sView.Cells[cellCt09[1], cellCt09[0]].Value = 0;
                            sView.Cells[cellCt10[1], cellCt10[0]].Value = 0;
                        }
                    }
                    // This block is not chained to the else-if above, but all five checkbox
                    // positions differ, so a click matches only one block. Setting the partner to
                    // the opposite value keeps exactly one of X5 and X7 ticked: unticking X5 ticks
                    // X7, and ticking X5 unticks X7.
                    if (idxRow == cellChuyenNhuongVonThoaThuan[1] && idxCol == cellChuyenNhuongVonThoaThuan[0])
                    {
                        bool checkChuyenNhuongVonThoaThuan = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value);
                        if (checkChuyenNhuongVonThoaThuan)
                        {
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value = false;
                        }
                        else
                        {
                            sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value = true;
                        }
                    }
                    if (idxRow == cellChuyenNhuongVonKhac[1] && idxCol == cellChuyenNhuongVonKhac[0])
                    {
                        bool checkChuyenNhuongVonKhac = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonKhac[1], cellChuyenNhuongVonKhac[0]].Value);
                        if (checkChuyenNhuongVonKhac)
                        {
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value = false;
                        }
                        else
                        {
                            sView.Cells[cellChuyenNhuongVonThoaThuan[1], cellChuyenNhuongVonThoaThuan[0]].Value = true;
                        }
                    }
                    // The boxes are read again because the branches above may have changed them.
                    // Locking all three amount cells first and then unlocking by the current ticks
                    // makes the result depend only on the final state; for example, after ticking
                    // L9, U52 and U54 are locked and U53 is open.
                    checkChuyenNhuongVon = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVon[1], cellChuyenNhuongVon[0]].Value);
                    checkChuyenNhuongMuaCP = Convert.ToBoolean(sView.Cells[cellChuyenNhuongMuaCP[1], cellChuyenNhuongMuaCP[0]].Value);
                    checkChuyenNhuongQuyenGV = Convert.ToBoolean(sView.Cells[cellChuyenNhuongQuyenGV[1], cellChuyenNhuongQuyenGV[0]].Value);
                    sView.Cells[cellCt09[1], cellCt09[0]].Locked = true;
                    sView.Cells[cellCt10[1], cellCt10[0]].Locked = true;
                    sView.Cells[cellCt11[1], cellCt11[0]].Locked = true;
                    if (checkChuyenNhuongVon)
                    {
                        sView.Cells[cellCt09[1], cellCt09[0]].Locked = false;
                    }
                    if (checkChuyenNhuongMuaCP)
                    {
                        sView.Cells[cellCt10[1], cellCt10[0]].Locked = false;
                    }
                    if (checkChuyenNhuongQuyenGV)
                    {
                        sView.Cells[cellCt11[1], cellCt11[0]].Locked = false;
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
