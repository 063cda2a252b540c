/*
 * Reacts to an edit in column U of the first sheet by writing formulas into dependent cells, so
 * the spreadsheet recomputes rows 56, 57, 59 and 62 itself. Several of the three checks can fire
 * for one edit.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                int U = HTKKFile.ColumnLettersToIndex("U");
                // Rows are 1-based as in the formula text; cell indexers subtract 1, as they also
                // do for U.
                int R54 = 54; int R55 = 55; int R56 = 56; int R57 = 57; int R58 = 58; int R59 = 59; int R60 = 60; int R62 = 62;

                // U59 = U57 * (U58/U55) * 50%, only if U55 != 0
                if (iCol == U && (iRow == R55 || iRow == R57 || iRow == R58))
                {
                    // The U55<>0 guard avoids division by zero; e.g. U55=1000, U57=50, U58=200
                    // gives ROUND(50*0.2*0.5)=5.
                    string formula = "IF(U" + R55 + "<>0,ROUND(U" + R57 + "*(U" + R58 + "/U" + R55 + ")*0.5,0),0)";
                    sheetView.Cells[R59 - 1, U - 1].Formula = formula;
                }

                // U56 and U57 = ROUND(U55 * 5%, 0)
                if (iCol == U && iRow == R55)
                {
                    string formula = "ROUND(U" + R55 + "*0.05,0)";
                    sheetView.Cells[R56 - 1, U - 1].Formula = formula;
                    sheetView.Cells[R57 - 1, U - 1].Formula = formula;
                }

                // R62 cong thue = U57 - U59 + U61, neu am thi bang 0
                if (iCol == U && iRow != R54 && iRow != R60 && iRow >= R54 && iRow <= R62)
                {
                    // Fires for rows 55–59, 61 and 62; e.g. U57=50, U59=5, U61=0 gives 45.
                    sheetView.Cells[R62 - 1, U - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed, so formulas already written stay in place.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exc);
            }
        }
    }
}
