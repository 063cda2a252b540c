// Part of the stand-in for the FarPoint spreadsheet control: recalculation of the formula cells of
// a spread. A change marks the spread's formulas stale; reading a formula cell of a sheet whose
// AutoCalculation is on recomputes them all once, each formula evaluated on demand (so the cells
// it reads are computed first), with a cache per pass and a guard against cycles.
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    internal sealed class Calculation
    {
        internal int version;
        private Dictionary<CellData, object> pass;
        private HashSet<CellData> evaluating;

        /// <summary>Recomputes the sheets with AutoCalculation on if anything changed since their last pass.</summary>
        internal void Ensure(SheetView sheet)
        {
            if (pass != null || sheet.calcVersion == version) return;
            Run(sheet.Family, true);
        }

        internal void Recalculate(IList<SheetView> family)
        {
            if (pass == null) Run(family, false);
        }

        private void Run(IList<SheetView> family, bool onlyAuto)
        {
            pass = new Dictionary<CellData, object>();
            evaluating = new HashSet<CellData>();
            try
            {
                foreach (SheetView sheet in family.ToList())
                {
                    if (onlyAuto && !sheet.AutoCalculation) continue;
                    foreach (CellData data in sheet.cells.Values.Where(d => d.Formula != null).ToList())
                        Evaluate(sheet, data);
                    sheet.calcVersion = version;
                }
            }
            finally
            {
                pass = null;
                evaluating = null;
            }
        }

        private object Evaluate(SheetView sheet, CellData data)
        {
            object result;
            if (pass.TryGetValue(data, out result)) return result;
            if (!evaluating.Add(data)) return data.Value;
            result = FormulaEngine.Evaluate(data.Formula, new Context(this, sheet));
            evaluating.Remove(data);
            pass[data] = result;
            data.Value = result;
            return result;
        }

        /// <summary>What a formula of one sheet sees: the cells of every sheet of the spread.</summary>
        private sealed class Context : IFormulaContext
        {
            private readonly Calculation calculation;
            private readonly SheetView sheet;

            public Context(Calculation calculation, SheetView sheet)
            {
                this.calculation = calculation;
                this.sheet = sheet;
            }

            public object GetCellValue(string sheetName, int row, int col)
            {
                SheetView target = sheetName == null ? sheet : sheet.Family.FirstOrDefault(s => string.Equals(s.SheetName, sheetName, StringComparison.OrdinalIgnoreCase));
                if (target == null) return FormulaError.Ref;
                CellData data = target.Find(row, col);
                if (data == null) return null;
                object value = data.Formula != null ? calculation.Evaluate(target, data) : data.Value;
                BaseCellType type = data.CellType as BaseCellType;
                if (type != null) value = type.Convert(value);
                double number;
                if (!(value is string) && !(value is double) && BaseCellType.TryGetNumber(value, out number)) return number;
                return value;
            }
        }
    }
}
