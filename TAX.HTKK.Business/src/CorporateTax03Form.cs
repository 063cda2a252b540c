/*
 * Holds two checks for the corporate tax form's spreadsheet. ValidatePeriod_axfpsPhuLuc checks a
 * checkbox cell on the first sheet, asks the user to confirm in a dialog whose message depends on
 * the tax year, and returns the answer. Refresh_1 rewrites one total on sheet 1 and then links the
 * first sheet's total cell to totals on sheets 1 to 3.
 */
using System;
using FarPoint.Win.Spread;
using FarPoint.Win;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

using Newtonsoft.Json.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Đối chiếu thời kì tính thuế - phụ lục ban hành kèm theo thông tư 156/2013/TT-BTC
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            bool validate = true;
            try
            {
                var bYear = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
                if (bYear < 2017)
                {
                    // If cell (2,0) holds null or a non-boolean, this cast throws, and the catch
                    // logs it and returns false.
                    if ((Boolean)winFpSpread.Sheets[0].Cells[2, 0].Value == true)
                    {
                        var frmMess = new frmMessage("0482", "2", "", "Thông báo");
                        frmMess.ShowDialog();
                        // When the box is ticked, the user's Yes or No answer decides the result.
                        // When it is not ticked, the method returns true.
                        return frmMess.Yes;
                    }
                }
                else
                {
                    if ((Boolean)winFpSpread.Sheets[0].Cells[2, 0].Value == true)
                    {

                        var frmMess = new frmMessage("0483", "2", "", "Thông báo");
                        frmMess.ShowDialog();
                        return frmMess.Yes;


                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                validate = false;
            }
            return validate;
        }

        public static void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (actionType == 2) // Xóa
                {
                    // The formula is cleared before the value is written so that the 0 stays
                    // fixed. Row index 40 is the cell that the later cross-sheet formula calls
                    // E41.
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].ResetFormula();
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Formula = "E37+E40";
                }

                // Sheet names are wrapped in quotes so that names containing spaces still resolve
                // in the references.
                string formula = "'" + winFpSpread.Sheets[1].SheetName + "'!E41+'" + winFpSpread.Sheets[2].SheetName + "'!E38+'" + winFpSpread.Sheets[3].SheetName + "'!E50";

                var sheet = winFpSpread.Sheets[0];

                sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].ResetFormula();
                sheet.Cells[30, HTKKFile.ColumnLettersToIndex("O") - 1].Formula = formula;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
