/*
 * Drives the first sheet of one tax form in a FarPoint Spread grid. AutoBindData_0 fills the
 * starting checkbox, text and settlement cells from the period and shared taxpayer data, and
 * CellChange_0 and ButtonClick_0 react to edits and clicks. isValidDuLieuTK runs ValidateSheetData
 * and then merges per-sheet warning levels into the tab colours. Cells are found by
 * letter-and-number labels that GeneralFunctions.ArrayCellId turns into int arrays, where index 1
 * is used as the row and index 0 as the column. Every method logs any exception under its own name
 * through HTKKFile.Log and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class TaxFormSheetController4
    {
        /// <summary>
        /// Each CellId_ property converts its label afresh on every read, so a change to the
        /// backing label string takes effect at the next access.
        /// </summary>
        private int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct01Val);
            }
        }
        private int[] CellId_ct02Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct02Val);
            }
        }
        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct03Val);
            }
        }
        private int[] CellId_ct11_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct11_donvi);
            }
        }
        private int[] CellId_ct11_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct11_daily);
            }
        }
        /// <summary>
        /// X_31 and Y_31 receive the text codes that AutoBindData_0 picks for the chosen option.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }
        private int[] CellId_Y31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("Y_31");
            }
        }
        /// <summary>
        /// AV_100, AV_103 and AV_105 are the three cells that CellChange_0 rewires and that
        /// ValidateSheetData compares with their BH cells of the same number.
        /// </summary>
        private int[] CellId_ct16
        {
            get { return GeneralFunctions.ArrayCellId("AV_100"); }
        }
        private int[] CellId_ct19
        {
            get { return GeneralFunctions.ArrayCellId("AV_103"); }
        }
        private int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId("AV_105"); }
        }

        /// <summary>
        /// These E-column cells hold message texts, which ValidateSheetData reads through
        /// HTKKFile.GetMessage before it marks a failing cell.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId("E_13"); }
        }
        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId("E_19"); }
        }
        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }
        private int[] CellId_E26
        {
            get { return GeneralFunctions.ArrayCellId("E_26"); }
        }
        private int[] CellId_E27
        {
            get { return GeneralFunctions.ArrayCellId("E_27"); }
        }
        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId("E_28"); }
        }
        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId("E_31"); }
        }
        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }
        private int[] CellId_E33
        {
            get { return GeneralFunctions.ArrayCellId("E_33"); }
        }

        /// <summary>
        /// Labels for the three choice cells on row 30; AutoBindData_0 sets exactly one of them to
        /// true for each known code.
        /// </summary>
        private string cellId_ct01Val = "O_30";
        private string cellId_ct02Val = "P_30";
        private string cellId_ct03Val = "Q_30";
        /// <summary>
        /// AU_65 and AC_65 are the unit and agent checkboxes; ButtonClick_0 clears one when the
        /// other is ticked, and ValidateSheetData demands exactly one ticked.
        /// </summary>
        private string cellId_ct11_donvi = "AU_65";
        private string cellId_ct11_daily = "AC_65";

        /// <summary>
        /// Unlike the properties above, these two arrays are converted only once, when the
        /// controller is constructed.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");


        /// <summary>
        /// Works only on sheet 0 and the first SheetInfo, so ToKhaiInfo.SheetInfos must hold at
        /// least one entry.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                string tieuMucHachToanVal = PeriodInfo.TieuMucHachToanVal;

                // Only the codes "1", "2" and "3" change anything; null or any other value leaves
                // the three choice cells and X_31/Y_31 as they are.
                if (tieuMucHachToanVal != null)
                {
                    switch (tieuMucHachToanVal)
                    {
                        case "1":
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheetView.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheetView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3752";
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                            break;
                        case "2":
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            sheetView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3802";
                            // Code "2" empties X_31 rather than writing a code, so a value left by
                            // an earlier choice does not remain.
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "";
                            break;
                        case "3":
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheetView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3952";
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                            break;
                    }
                }
                // An agent counts as present only when both its name and tax number are non-empty;
                // a sheet read from a data file keeps its stored agent tick instead of having it
                // forced on.
                if (!string.IsNullOrEmpty(TTinChung.tenDLyThue) && !string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    if (!sheetInfo.IsReadDataFile)
                        sheetView.Cells[CellId_ct11_daily[1], CellId_ct11_daily[0]].Value = true;
                }
                else
                {
                    // Without a complete agent, both checkbox cells go through ChangeValueCell
                    // with the same arguments.
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct11_donvi[1], CellId_ct11_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct11_daily[1], CellId_ct11_daily[0], true, "", false);
                }
                // The settlement name and code are written only when a code exists, so an empty
                // code leaves H_30 and I_30 untouched.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sheetView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheetView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int ActiveSheet = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Edits on any other sheet are ignored.
                if (ActiveSheet == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];

                    string ma100 = "BH100";
                    string ma103 = "BH103";
                    string ma105 = "BH105";
                    // Each check fires only for an edit one column to the right of its target AV
                    // cell on the listed rows, and then sets the target's formula to the BH cell
                    // with the same number, for example AV_100 gets "BH100".
                    if ((iRow == 98 || iRow == 99) && CellId_ct16[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct16[1], CellId_ct16[0]].Formula = ma100;
                    }
                    if ((iRow == 101 || iRow == 102) && CellId_ct19[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct19[1], CellId_ct19[0]].Formula = ma103;
                    }
                    // AV_103 and AV_105 share a column, so an edit on row 101 or 102 there resets
                    // both formulas, while row 104 resets only AV_105.
                    if ((iRow == 101 || iRow == 102 || iRow == 104) && CellId_ct21[0] + 1 == iCol)
                    {
                        sheetView.Cells[CellId_ct21[1], CellId_ct21[0]].Formula = ma105;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    // Only a tick clears the opposite box; unticking either box leaves the other
                    // one as it is.
                    if (idxRow == CellId_ct11_daily[1] && idxCol == CellId_ct11_daily[0])
                    {
                        // A null cell value converts to false, so an empty box never clears the
                        // other one.
                        bool cff = Convert.ToBoolean(sheetView.Cells[CellId_ct11_daily[1], CellId_ct11_daily[0]].Value);
                        if (cff) sheetView.Cells[CellId_ct11_donvi[1], CellId_ct11_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct11_donvi[1] && idxCol == CellId_ct11_donvi[0])
                    {
                        bool cff = Convert.ToBoolean(sheetView.Cells[CellId_ct11_donvi[1], CellId_ct11_donvi[0]].Value);
                        if (cff) sheetView.Cells[CellId_ct11_daily[1], CellId_ct11_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // ValidateSheetData runs first and sets tab 0's colour, so a levelWarning entry
                // for key 0 with a level other than 1 or 2 then turns a pink tab 0 back to white.
                ValidateSheetData(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int shindex;
                int levelV;
                // Keys are used directly as TabStrip indexes, so each key must name an existing
                // tab.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    shindex = item.Key;
                    levelV = item.Value;
                    // Level 2 turns a tab pink unless it already is. Level 1 turns it yellow only
                    // from white. Every other level sets the tab to white.
                    if (levelV == 2 && winFpSpread.TabStrip[shindex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[shindex].BackColor = Color.Pink;
                    else if (levelV == 1 && winFpSpread.TabStrip[shindex].BackColor == Color.White)
                        winFpSpread.TabStrip[shindex].BackColor = Color.Yellow;
                    else if (levelV != 1 && levelV != 2) winFpSpread.TabStrip[shindex].BackColor = Color.White;
                }
                // The result depends only on tabs 0 and 1, so the grid needs at least two tabs; a
                // yellow tab still passes.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ValidateSheetData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // validate keeps the worst outcome of all the checks: each failure sets it to 2
                // and nothing lowers it again, so a later passing check cannot hide an earlier
                // failure.
                int validate = 0;
                string messRequire = HTKKFile.GetMessage(sheetView, CellId_E13);
                string messDonViCoTMST = HTKKFile.GetMessage(sheetView, CellId_E19);
                string messDuLieuNopDonVi = HTKKFile.GetMessage(sheetView, CellId_E25);
                string messSumXVa28 = HTKKFile.GetMessage(sheetView, CellId_E31);
                string messSumYVa31 = HTKKFile.GetMessage(sheetView, CellId_E32);
                
                bool isDonVi = Convert.ToBoolean(sheetView.Cells[CellId_ct11_donvi[1], CellId_ct11_donvi[0]].Value);
                bool isCaNhan = Convert.ToBoolean(sheetView.Cells[CellId_ct11_daily[1], CellId_ct11_daily[0]].Value);

                // Old marks on both checkbox cells are removed before any check, so a sheet that
                // now passes loses its earlier pink marks.
                HTKKFile.RemoveValidate(sheetView, CellId_ct11_daily[1], CellId_ct11_daily[0], false);
                HTKKFile.RemoveValidate(sheetView, CellId_ct11_donvi[1], CellId_ct11_donvi[0], false);
                // The checkbox rule applies only when the shared agent tax number is not null by
                // isNullString; both boxes ticked and no box ticked fail with different messages.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isDonVi && isCaNhan)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct11_daily[1], CellId_ct11_daily[0], messDuLieuNopDonVi, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct11_donvi[1], CellId_ct11_donvi[0], messDuLieuNopDonVi, 0);
                        validate = 2;
                    }
                    else if (!isDonVi && !isCaNhan)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct11_daily[1], CellId_ct11_daily[0], messDonViCoTMST, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct11_donvi[1], CellId_ct11_donvi[0], messDonViCoTMST, 0);
                        validate = 2;
                    }
                }

                // W_58 is optional: empty text passes, and any other text must pass
                // ValidateBase.CheckMaSoThue.
                int[] CellSumXVa31 = GeneralFunctions.ArrayCellId("W_58");
                string strSumXVa28 = sheetView.Cells[CellSumXVa31[1], CellSumXVa31[0]].Text;
                HTKKFile.RemoveValidate(sheetView, CellSumXVa31[1], CellSumXVa31[0], false);
                if (!string.IsNullOrEmpty(strSumXVa28))
                {
                    if (!ValidateBase.CheckMaSoThue(strSumXVa28))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellSumXVa31[1], CellSumXVa31[0], messRequire, 0);
                        validate = 2;
                    }
                }

                // Each pass compares AV_n with BH_n for n = 100, 103 and 105, clearing the AV
                // cell's old mark first.
                int[] mangVt = new int[3] { 100, 103, 105 };
                for (int i = 0; i < mangVt.Length; i++)
                {
                    int[] AVs = GeneralFunctions.ArrayCellId("AV_" + mangVt[i]);
                    int[] BHs = GeneralFunctions.ArrayCellId("BH_" + mangVt[i]);
                    double value1 = ConvertHelpers.ConvertToDouble(sheetView.Cells[BHs[1], BHs[0]].Value);
                    double value2 = ConvertHelpers.ConvertToDouble(sheetView.Cells[AVs[1], AVs[0]].Value);
                    double range = 0;

                    HTKKFile.RemoveValidateBackGround(sheetView, AVs[1], AVs[0]);
                    // The allowed gap is 0.1% of |BH| capped at 5. For BH = 2000 the gap is 2, so
                    // AV passes from 1998 to 2002 in size; for BH = 10000 the cap gives 9995 to
                    // 10005; for BH = 0 AV must be 0. Sizes are compared, so AV = -2000 also
                    // passes against BH = 2000.
                    range = Math.Abs(value1) * 0.001 < 5d ? Math.Abs(value1) * 0.001 : 5d;
                    if (Math.Abs(value2) > Math.Abs(value1) + range || Math.Abs(value2) < Math.Abs(value1) - range)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, AVs[1], AVs[0], messSumXVa28, 0);
                        validate = 2;
                    }
                }
                // Tab 0's colour follows validate, pink for 2, yellow for 1 and white otherwise,
                // and isValidDuLieuTK later reads this colour.
                if (validate == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (validate == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
