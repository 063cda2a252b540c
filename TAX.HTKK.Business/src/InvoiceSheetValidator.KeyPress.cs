/*
 * Filters keystrokes in the invoice spread by sheet, row and column, and runs the declaration's
 * per-sheet checks. KeyPress turns column letters into indices and works out each table's data row
 * range from its template start row and row count. When the edited cell is in a listed column
 * inside that range, it hands the event to GeneralFunctions.CompareKeycode with a filter type.
 * isValidDuLieuTK calls Validate_0, Validate_1 and Validate_2 in that order with the same
 * arguments. Each method logs any exception under its own name and rethrows it.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class InvoiceSheetValidator
    {
        /// <summary>
        /// Key filters of KeyPress, as GeneralFunctions.CompareKeycode takes them: NUMBER lets
        /// digits only; ALL is a type CompareKeycode has no filter for, so every key passes.
        /// </summary>
        private static class COMPARE_KEYCODE_TYPE
        {
            public const int NUMBER = 1;
            public const int ALL = -1;
        }

        /// <summary>
        /// Bắt sự kiện nhấn phím trên spread
        /// </summary>
        /// <param name="winFpSpread">Spread</param>
        /// <param name="idxRow">Vị trí dòng tương ứng với nội dung bắt sự kiện</param>
        /// <param name="idxCol">Vị trí cột tương ứng với nội dung bắt sự kiện</param>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                //0
                int colNumberH = HTKKFile.ColumnLettersToIndex("H") - 1;
                // Each index is ColumnLettersToIndex minus one, which is the form compared against
                // idxCol below.
                int colNumberI = HTKKFile.ColumnLettersToIndex("I") - 1;
                int colNumberJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                int colNumberK = HTKKFile.ColumnLettersToIndex("K") - 1;
                int colNumberL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int colNumberM = HTKKFile.ColumnLettersToIndex("M") - 1;
                // From here on, variable names and letters differ: colNumberQ, colNumberS,
                // colNumberU, colNumberW and colNumberX hold columns R, T, V, X and Y, and the
                // checks below use these letters.
                int colNumberQ = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colNumberS = HTKKFile.ColumnLettersToIndex("T") - 1;
                int colNumberU = HTKKFile.ColumnLettersToIndex("V") - 1;
                int colNumberW = HTKKFile.ColumnLettersToIndex("X") - 1;
                int colNumberX = HTKKFile.ColumnLettersToIndex("Y") - 1;

                //[{ "value" : "V" }, {"value" : "Y" }]
                //1,2

                if (idxSheet == 0)
                {
                    SheetView shActive = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                    // The start row is moved down by one, and the range covers RowsValues.Count
                    // rows. For example, start 10 with 3 rows gives rows 9 to 11. With no rows,
                    // dataRowTo is below dataRowFrom and no row matches.
                    int dataRowFrom = TableInfo.Location.DataLocationTemplateRowStart - 1;
                    int dataRowTo = dataRowFrom + TableInfo.RowsValues.Count - 1;
                    if (idxRow >= dataRowFrom && idxRow <= dataRowTo)
                    {
                        // Columns H through M, Y and V take digits only.
                        if (idxCol == colNumberH || idxCol == colNumberI || idxCol == colNumberJ || idxCol == colNumberK
                           || idxCol == colNumberL || idxCol == colNumberM || idxCol == colNumberX || idxCol == colNumberU)
                        {
                            // CompareKeycode gets the event itself, so any filtering takes effect
                            // on e.
                            GeneralFunctions.CompareKeycode(e, COMPARE_KEYCODE_TYPE.NUMBER);
                        }

                        // Columns R, T and X get the ALL type, so every key passes there.
                        if (idxCol == colNumberQ || idxCol == colNumberS || idxCol == colNumberW)
                        {
                            GeneralFunctions.CompareKeycode(e, COMPARE_KEYCODE_TYPE.ALL);
                        }
                    }
                }

                // On the second sheet, a row in either of the two tables' data ranges gets
                // digits-only input in columns V and Y.
                if (idxSheet == 1)
                {
                    int colNumber6 = HTKKFile.ColumnLettersToIndex("V") - 1;
                    int colNumber9 = HTKKFile.ColumnLettersToIndex("Y") - 1;

                    SheetView shActive = winFpSpread.Sheets[1];
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];
                    HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                    int dataRowFrom = TableInfo.Location.DataLocationTemplateRowStart - 1;
                    int dataRowTo = dataRowFrom + TableInfo.RowsValues.Count - 1;

                    // Expects the second sheet to hold a second table at Tables[1].
                    HTKKCMCTableInfo TableInfo2 = SheetInfo.Tables[1];
                    int dataRowFrom2 = TableInfo2.Location.DataLocationTemplateRowStart - 1;
                    int dataRowTo2 = dataRowFrom2 + TableInfo2.RowsValues.Count - 1;
                    // Each range is computed the same way as on the first sheet, and either one
                    // matching is enough.
                    if ((idxRow >= dataRowFrom && idxRow <= dataRowTo) || (idxRow >= dataRowFrom2 && idxRow <= dataRowTo2))
                    {
                        if (idxCol == colNumber6 || idxCol == colNumber9)
                        {
                            GeneralFunctions.CompareKeycode(e, COMPARE_KEYCODE_TYPE.NUMBER);
                        }
                    }

                }

                // The third sheet checks only its first table, with the same V and Y digit rule.
                if (idxSheet == 2)
                {
                    int colNumber6 = HTKKFile.ColumnLettersToIndex("V") - 1;
                    int colNumber9 = HTKKFile.ColumnLettersToIndex("Y") - 1;

                    SheetView shActive = winFpSpread.Sheets[2];
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[2];
                    HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                    int dataRowFrom = TableInfo.Location.DataLocationTemplateRowStart - 1;
                    int dataRowTo = dataRowFrom + TableInfo.RowsValues.Count - 1;

                    if (idxRow >= dataRowFrom && idxRow <= dataRowTo)
                    {
                        if (idxCol == colNumber6 || idxCol == colNumber9)
                        {
                            GeneralFunctions.CompareKeycode(e, COMPARE_KEYCODE_TYPE.NUMBER);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under the method name, then passes the exception on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The try block is empty, so leaving a cell on this sheet does nothing.
        /// </summary>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true whenever the three Validate calls finish without throwing. Their results,
        /// if any, are not read here.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // All three calls share levelWarning and run in sheet order 0, 1, 2. An exception
                // in one stops the later ones.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
