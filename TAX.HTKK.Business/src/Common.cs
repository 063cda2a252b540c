/*
 * Caches cell formulas keyed by sheet index, row and column, so that one can be fetched later,
 * optionally with references to its old row rewritten to a new row.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public class Common
    {
        public List<CacheFormula> formulas = new List<CacheFormula>();
        public void setCacheFormula(int indexSheet, int row, int col, string formula)
        {
            CacheFormula cacheFormulas = new CacheFormula();
            cacheFormulas.indexSheet = indexSheet;
            cacheFormulas.row = row;
            cacheFormulas.col = col;
            cacheFormulas.formula = formula;
            formulas.Add(cacheFormulas);
        }

        /// <summary>
        /// Reads the formula at row - 1, col - 1, so row and col are one-based, and they are stored
        /// one-based as given.
        /// </summary>
        public void setCacheFormula(FarPoint.Win.Spread.SheetView sView, int indexSheet, int row, int col)
        {
            string formula = sView.Cells[row - 1, col - 1].Formula;
            CacheFormula cacheFormulas = new CacheFormula();
            cacheFormulas.indexSheet = indexSheet;
            cacheFormulas.row = row;
            cacheFormulas.col = col;
            cacheFormulas.formula = formula;
            formulas.Add(cacheFormulas);
        }

        /// <summary>
        /// Uses the first matching entry, so with duplicates the earliest one added wins. When
        /// nothing matches, formula is null, the access throws, and the catch logs it and returns
        /// "".
        /// </summary>
        public string getCacheFormula(int indexSheet, int oldRow, int oldCol, int replaceToNewRow)
        {
            try
            {
                if (formulas.Count == 0) return "";
                var formula = formulas.FirstOrDefault(x => x.indexSheet == indexSheet && x.row == oldRow && x.col == oldCol);
                // A negative replaceToNewRow returns the formula unchanged. The lookahead also
                // rejects "(", so a function name ending in the old row number, such as LOG10(
                // with old row 10, is left alone.
                if (replaceToNewRow >= 0)
                {
                    // Only the row part of cell references equal to the old row changes. For example,
                    // old row 1 to new row 5 turns "A1+B12" into "A5+B12".
                    var newFormula = Regex.Replace(formula.formula,
                        @"(?<![A-Za-z0-9_])([A-Za-z]{1,3}\$?)" + oldRow.ToString() + @"(?![0-9A-Za-z_(])",
                        "${1}" + replaceToNewRow.ToString());
                    return newFormula;
                }
                return formula.formula;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }
    }

    public class CacheFormula
    {
        public int indexSheet { get; set; }
        public int row { get; set; }
        public int col { get; set; }
        public string formula { get; set; }
    }
}
