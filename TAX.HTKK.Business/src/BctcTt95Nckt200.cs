/*
 * Ties the text cell in column T of row index 10 on sheet 0 to a checkbox. ButtonClick_0 and
 * AutoBindData_0 read the checkbox at cell id D_11 and unlock T only when it is ticked; the click
 * also clears T when unticked. isValidDuLieuTK requires T to be non-empty whenever the boolean in
 * column D of that row is true, marks T pink with a message otherwise, and colours tab 0 to match.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class BctcTt95Nckt200
    {
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int num = 0;
                // When column D reads false, T is not checked at all, so the level stays 0 and tab
                // 0 turns white.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("D") - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text))
                    {
                        // The message text comes from the cell with id E_37, and level 2 later
                        // makes tab 0 pink.
                        HTKKFile.SetNodeBackGroundPink(sheetView, 10, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        num = 2;
                    }
                    else
                    {
                        // A filled T has any earlier pink marking removed.
                        HTKKFile.RemoveValidate(sheetView, 10, HTKKFile.ColumnLettersToIndex("T") - 1);
                    }
                }
                // The result is false only when the level is 2 and tab 0 was already pink; every
                // other path returns true.
                if ((num == 2 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink) || (num == 1 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Yellow))
                {
                    return false;
                }
                if (num == 2 && winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.Pink)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                }
                else if (num == 1 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.White)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                }
                else if (num == 0)
                {
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return true;
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int[] array = GeneralFunctions.ArrayCellId("D_11");
                string valueCustom = GeneralFunctions.GetValueCustom(sheetView, array[1] + 1, array[0] + 1, "2");
                // Convert.ToBoolean throws FormatException on text other than "True" or "False",
                // ignoring case; the catch logs and rethrows it.
                if (idxCol == array[0] && idxRow == array[1])
                {
                    // Ticking unlocks T; unticking locks it and also empties its text below.
                    sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(valueCustom);
                    if (!Convert.ToBoolean(valueCustom))
                    {
                        sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int[] array = GeneralFunctions.ArrayCellId("D_11");
                string valueCustom = GeneralFunctions.GetValueCustom(sheetView, array[1] + 1, array[0] + 1, "2");
                // Reapplies the lock from the stored checkbox value on bind without clearing T, so
                // a value loaded with an unticked box stays in place but cannot be edited.
                sheetView.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(valueCustom);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
