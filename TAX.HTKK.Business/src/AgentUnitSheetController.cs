/*
 * Keeps the donVi and daiLy checkbox cells (I17, O17) on sheet 0 consistent with whether
 * TTinChung.mstDLyThue holds a value. AutoBindData_0 sets their starting state and, on a new
 * declaration, writes today's date into R68. ButtonClick_0 unchecks the other box when one is
 * checked. Validate_0 marks both cells pink with a message when their combination is not allowed
 * and colors tab 0, and isValidDuLieuTK then colors the other tabs from levelWarning. Cell
 * positions come from GeneralFunctions.ArrayCellId, indexed [0] for column and [1] for row, and
 * every public method logs an exception through HTKKFile.Log and rethrows it.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class AgentUnitSheetController
    {
        /// <summary>
        /// Runs when the declaration opens. IsReadDataFile false means a new declaration, so
        /// defaults are written; when it is true, values loaded from file are kept. The exception
        /// is the empty-mstDLyThue branch, which clears both option cells whether or not the data
        /// came from file.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                //Đặt value cho ô
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax code, both option boxes are cleared to an
                    // empty value, so neither starts out chosen.
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct13_donVi[1], CellId_ct13_donVi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct13_daiLy[1], CellId_ct13_daiLy[0], true, "", false);
                }
                else
                {
                    // A new declaration with an agent code starts with daiLy checked and donVi
                    // left as it is, so exactly one box is checked and Validate_0 passes. Both
                    // cells are given the same CheckBoxCellType instance.
                    if (!sheetInfo.IsReadDataFile)
                    {
                        CheckBoxCellType checkBoxType = new CheckBoxCellType();
                        sViewTK.Cells[CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]].CellType = checkBoxType;
                        sViewTK.Cells[CellId_ct13_donVi[1], CellId_ct13_donVi[0]].CellType = checkBoxType;
                        sViewTK.Cells[CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]].Value = true;
                    }
                }
                if (!sheetInfo.IsReadDataFile)
                {
                    // The date is written as text with a two-digit day, a two-digit month and a
                    // four-digit year. A loaded declaration keeps the date it was saved with.
                    sViewTK.Cells[CellId_R68[1], CellId_R68[0]].Text = DateTime.Now.ToString("dd/MM/yyyy");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        //Sự kiện ChangeCell
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int s = winFpSpread.ActiveSheetIndex;// so sheet hien tai
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (s == 0)
                {
                    FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[s];

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        //Sự kiện Mouse
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    // The clicked position arrives as idxRow and idxCol and is compared with each
                    // cell's [row, column]. Checking one box unchecks the other. Unchecking a box
                    // leaves the other as it is, so both can end up unchecked, and Validate_0
                    // reports that when mstDLyThue is set.
                    if (idxRow == CellId_ct13_daiLy[1] && idxCol == CellId_ct13_daiLy[0])
                    {
                        // An empty cell, whose Value is null, converts to false, so nothing is
                        // cleared.
                        bool blnDly = Convert.ToBoolean(sView.Cells[CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]].Value);
                        if (blnDly) sView.Cells[CellId_ct13_donVi[1], CellId_ct13_donVi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct13_donVi[1] && idxCol == CellId_ct13_donVi[0])
                    {
                        bool blnDly = Convert.ToBoolean(sView.Cells[CellId_ct13_donVi[1], CellId_ct13_donVi[0]].Value);
                        if (blnDly) sView.Cells[CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns false only when Validate_0 has just turned tab 0 pink, and in that case the
        /// levelWarning loop is skipped. Otherwise it returns true even if the loop turns some tab
        /// pink.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                #region Xử lý tô màu TabStrip
                // This relies on Validate_0 having just set tab 0's color; it must run
                // first.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
                // Keys are tab indices and must exist in TabStrip. An entry with key 0 can recolor
                // tab 0 after Validate_0 has left it white.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int level = item.Value;
                    // Level 2 sets pink. Level 1 sets yellow from white or keeps yellow or pink; any
                    // other level resets the tab to white.
                    if (level == 2) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    else if (level == 1 && (winFpSpread.TabStrip[sheetIndex].BackColor == Color.White || winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)) winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                    else if (level != 1) winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks the option pair against mstDLyThue. With an agent code, exactly one box must be
        /// checked: both checked gives the E22 message and neither gives the E23 message. Without
        /// an agent code, at most one may be checked, and both checked gives the E25 message. An
        /// allowed combination removes earlier marks from both cells through RemoveValidate.
        /// levelWarning is not read here.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int countError = 0;

                // The three error texts are read from the sheet cells E22, E23 and E25 through
                // HTKKFile.GetMessage, so those cells must hold the messages.
                string msg0165 = HTKKFile.GetMessage(sViewTK, CellId_E22);
                string msg0166 = HTKKFile.GetMessage(sViewTK, CellId_E23);
                string msg0167 = HTKKFile.GetMessage(sViewTK, CellId_E25);

                bool isDonVi = Convert.ToBoolean(sViewTK.Cells[CellId_ct13_donVi[1], CellId_ct13_donVi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(sViewTK.Cells[CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]].Value);

                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    //có thông tin đại lý thuế
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13_daiLy[1], CellId_ct13_daiLy[0], msg0165, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13_donVi[1], CellId_ct13_donVi[0], msg0165, 0);
                        countError = 2;
                    }
                    else if (!isDonVi && !isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13_daiLy[1], CellId_ct13_daiLy[0], msg0166, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13_donVi[1], CellId_ct13_donVi[0], msg0166, 0);
                        countError = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct13_donVi[1], CellId_ct13_donVi[0]);
                    }
                }
                else
                {
                    //Không có thông tin đại lý thuế
                    if (isDonVi && isDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13_daiLy[1], CellId_ct13_daiLy[0], msg0167, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct13_donVi[1], CellId_ct13_donVi[0], msg0167, 0);
                        countError = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct13_daiLy[1], CellId_ct13_daiLy[0]);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct13_donVi[1], CellId_ct13_donVi[0]);
                    }
                }
                // Each error case sets countError to 2, which turns the tab pink. With no error it
                // stays 0 and the tab turns white, clearing an earlier pink.
                if (countError == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (countError == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void XuLy(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        // Index
        private string cellId_R68 = "R_68";
        private string cellId_ct13_donVi = "I_17";
        private string cellId_ct13_daiLy = "O_17";
        /// <summary>
        /// Each getter calls ArrayCellId again on every access and returns the position as [column,
        /// row].
        /// </summary>
        private int[] CellId_R68 { get { return GeneralFunctions.ArrayCellId(cellId_R68); } }
        private int[] CellId_ct13_donVi { get { return GeneralFunctions.ArrayCellId(cellId_ct13_donVi); } }
        private int[] CellId_ct13_daiLy { get { return GeneralFunctions.ArrayCellId(cellId_ct13_daiLy); } }

        #region Xử lý sự kiện bảng kê
        /////------ Bảng kê
        private string cellId_U46 = "U_46";
        private string cellId_L47 = "L_47";
        private string cellId_Q47 = "Q_47";
        private int[] CellId_U46 { get { return GeneralFunctions.ArrayCellId(cellId_U46); } }
        private int[] CellId_L47 { get { return GeneralFunctions.ArrayCellId(cellId_L47); } }
        private int[] CellId_Q47 { get { return GeneralFunctions.ArrayCellId(cellId_Q47); } }

        /// <summary>
        /// These positions name cells whose contents are passed to HTKKFile.GetMessage to fetch
        /// message text.
        /// </summary>
        private int[] CellId_E22 { get { return GeneralFunctions.ArrayCellId("E_22"); } }
        private int[] CellId_E23 { get { return GeneralFunctions.ArrayCellId("E_23"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        #endregion
    }
}
