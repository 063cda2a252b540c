/*
 * Checks and refreshes a FarPoint spreadsheet for a tax form. The period check reads a boolean
 * cell on the first sheet and, if it is set, shows a confirmation message, returning the user's
 * answer. The message code depends on whether the period year is before 2017. The refresh sets a
 * row formula on the second sheet according to the action type, then links a total cell on the
 * first sheet to cells on the next three sheets by name.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using Newtonsoft.Json;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Returns true when the flag cell is false. Otherwise the user's answer decides. A failed
        /// cast, such as an empty cell, is logged and gives false.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            bool result = true;

            try
            {
                // A year that cannot be parsed becomes 0, so it takes the pre-2017 message.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) < 2017)
                {
                    if ((Boolean)winFpSpread.Sheets[0].Cells[2, 0].Value)
                    {
                        frmMessage confirm1 = new frmMessage("0482", "2", "", "Thông báo");
                        confirm1.ShowDialog();
                        return confirm1.Yes;
                    }
                }
                else
                {
                    if ((Boolean)winFpSpread.Sheets[0].Cells[2, 0].Value)
                    {
                        frmMessage confirm1 = new frmMessage("0483", "2", "", "Thông báo");
                        confirm1.ShowDialog();
                        return confirm1.Yes;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }

            return result;
        }

        public static void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                //Check loại tờ khai
                if (actionType == 2)
                {
                    // Zero-based row 40 is row 41 on the sheet, the E41 that the total below
                    // reads. For action type 2 it is fixed at 0.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E37+E40";

                // Quoting the sheet names keeps references valid when the names contain spaces.
                string formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41" +
                    "+'" + winFpSpread.Sheets[2].SheetName + "'!E38" +
                    "+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

                SheetView sheetView = winFpSpread.Sheets[0];

                sheetView.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheetView.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = formula;
            }
            catch (Exception ex)
            {
                // Only logged, so any formulas already set stay as they are.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
