/*
 * Sets up and recolours one return form. From year 2021 on, binding switches the main sheet
 * between two modes based on PeriodInfo.ThuHo. "TH" ticks K5, fixes Q43 and Q45 at 0 and taxes Q46
 * at 10%. Any other value puts a fresh check box in K5, unticks it, unlocks those two cells and
 * taxes Q46 at 2%. Validation only recolours tabs by warning level and reports success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data.SqlTypes;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    public class Gtgt04Nckt241
    {
        public void AutoBindData_0(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // A Nam that is not a number converts to 0, so the sheet is left unchanged before
                // 2021 or when the year cannot be read.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2021)
                {
                    // A null ThuHo throws here; the catch logs it and the sheet keeps its current
                    // layout.
                    if (PeriodInfo.ThuHo.Equals("TH"))
                    {
                        sView.Cells[4, HTKKFile.ColumnLettersToIndex("K") - 1].Value = true;
                        sView.Cells[42, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "0";
                        sView.Cells[42, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        sView.Cells[44, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "0";
                        sView.Cells[44, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        // The rate in V46 and the label in X46 are plain text; only the Z46
                        // formula computes anything.
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("V") - 1].Text = "10%";
                        // Z46 is 10% of Q46 rounded to whole units: 1,234,567 gives 123,456.7,
                        // shown as 123,457.
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = $"ROUND(Q46*10/100,0)";
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("X") - 1].Text = "[29]=[28]x10%";
                    }
                    else
                    {
                        CheckBoxCellType cbt = new CheckBoxCellType();
                        sView.Cells[4, HTKKFile.ColumnLettersToIndex("K") - 1].CellType = cbt;
                        sView.Cells[4, HTKKFile.ColumnLettersToIndex("K") - 1].Value = false;
                        // Unlocking keeps any 0 written by an earlier TH binding; these cells are
                        // not cleared.
                        sView.Cells[42, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        sView.Cells[44, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("V") - 1].Text = "2%";
                        // Z46 is 2% of Q46: 1,234,567 gives 24,691.34, rounded to 24,691.
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("Z") - 1].Formula = $"ROUND(Q46*2/100,0)";
                        sView.Cells[45, HTKKFile.ColumnLettersToIndex("X") - 1].Text = "[29]=[28]x2%";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool isValid = true;
                #region Thay đổi giao diện     

                int tabIndex, levelValue;
                // Same ranking as in the other form: 2 forces pink, 1 turns only a white tab
                // yellow, and any other value resets the tab to white.
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    tabIndex = kvp.Key;
                    levelValue = kvp.Value;
                    if (levelValue == 2)
                    {
                        if (winFpSpread.TabStrip[tabIndex].BackColor != Color.Pink)
                            winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                    }
                    else if (levelValue == 1)
                    {
                        if (winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                            winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                    }
                    else
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.White;
                }

                #endregion

                // Always true when no exception occurs.
                return isValid;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // A failure such as an unknown tab index is logged and then passed on to the
                // caller.
                throw ex;
            }
        }

        public int GetDefaultYear()
        {
            // Current local year taken from the system clock.
            return DateTime.Now.Year;
        }
    }
}
