/*
 * Rebuilds dependent formulas in column U of the first sheet after a cell there is edited; only
 * formula text is assigned, and the spreadsheet computes the values.
 */
using FarPoint.Win.Spread;
using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        public void CellChange_0(
            FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                var columnU = HTKKFile.ColumnLettersToIndex("U");
                int iRowKieuHienKe = 54, iRow55 = 55, iRow56 = 56, iRow57 = 57, iRow58 = 58
                    , iRow59 = 59, iRow60 = 60, iRow61 = 61, iRow62 = 62;

                // Row 59 halves U57 scaled by U58/U55, e.g. U55=200, U57=20, U58=100 gives 5; it
                // yields 0 when U55 is 0, avoiding division by zero.
                if (iCol == columnU && (iRow == iRow55 || iRow == iRow57 || iRow == iRow58))
                {
                    var sFormula = string.Format(@"IF(U{0}<>0,ROUND(U{1}*(U{2}/U{0})*0.5,0),0)",
                                  iRow55.ToString(), iRow57.ToString(), iRow58.ToString());
                    // Formula rows are one-based, while Cells indices are zero-based.
                    sheetView.Cells[iRow59 - 1, columnU - 1].Formula = sFormula;
                }

                if (iCol == columnU && iRow == iRow55)
                {
                    // Rows 56 and 57 become 5% of U55, rounded; e.g. 1234 gives 62.
                    var sFormula = string.Format(@"ROUND(U{0}*0.05,0)", iRow55.ToString());
                    sheetView.Cells[iRow56 - 1, columnU - 1].Formula = sFormula;
                    sheetView.Cells[iRow57 - 1, columnU - 1].Formula = sFormula;
                }

                // Only edits in rows 55–59 and 61 rebuild row 62.
                if ((iCol == columnU && iRow != iRowKieuHienKe && iRow != iRow60 && (iRow >= 54 && iRow <= 61)))
                {
                    // U57 - U59 + U61, floored at 0: 100 - 30 + 10 gives 80.
                    var sFormula = string.Format(@"IF(U{0}-U{1}+U{2}>0,U{0}-U{1}+U{2},0)",
                        iRow57.ToString(), iRow59.ToString(), iRow61.ToString());
                    sheetView.Cells[iRow62 - 1, columnU - 1].Formula = sFormula;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
