/*
 * Responds to an edit in column U of the first sheet by writing Excel-style formulas into
 * dependent rows of that column. Edits to rows 55, 57 or 58 rebuild row 59, an edit to row 55 also
 * sets rows 56 and 57, and edits in rows 55–61 other than 60 rebuild row 62.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CT20aReportLoader
    {
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView spSheet = winFpSpread.Sheets[0];

                int Column_U = HTKKFile.ColumnLettersToIndex("U");

                int IDX_54 = 54;
                int IDX_55 = 55;
                int IDX_56 = 56;
                int IDX_57 = 57;
                int IDX_58 = 58;
                int IDX_59 = 59;
                int IDX_60 = 60;
                int IDX_61 = 61;
                int IDX_62 = 62;
                
                // =IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)
                if (iCol == Column_U && (iRow == IDX_55 || iRow == IDX_57 || iRow == IDX_58))
                {
                    // Example: U55=1000, U57=50, U58=200 gives 50*(200/1000)*0.5 = 5; a zero U55
                    // yields 0 instead of dividing.
                    string formula = "IF(U" + IDX_55 + "<>0,ROUND(U" + IDX_57 + "*(U" + IDX_58 + "/U" + IDX_55 + ")*0.5,0),0)";
                    // Formula text uses one-based row numbers while Cells is zero-based, so row 59
                    // maps to index 58.
                    spSheet.Cells[IDX_59 - 1, Column_U - 1].Formula = formula;
                }

                // =ROUND(U55*0.05,0)
                if (iCol == Column_U && iRow == IDX_55)
                {
                    string formula = "ROUND(U" + IDX_55 + "*0.05,0)";
                    spSheet.Cells[IDX_56 - 1, Column_U - 1].Formula = formula;
                    spSheet.Cells[IDX_57 - 1, Column_U - 1].Formula = formula;
                }
                // =IF(U57-U59+U61>0,U57-U59+U61,0)
                if (iCol == Column_U && iRow != IDX_54 && iRow != IDX_60 && iRow >= IDX_54 && iRow <= IDX_61)
                {
                    // Example: U57=50, U59=5, U61=0 gives 45; a negative result is clamped to 0.
                    spSheet.Cells[IDX_62 - 1, Column_U - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the method name and not rethrown, so formulas already
                // written stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
