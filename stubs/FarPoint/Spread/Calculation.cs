// Part of the stand-in for the FarPoint spreadsheet control: recalculation of the formula cells of
// a spread. Every change gives the spread a new version; a formula cell read while its sheet's
// AutoCalculation is on is computed again when its result is older than that version, the cells it
// reads first (each once per version), with a guard against cycles. Recalculate computes them all.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    internal sealed class Calculation
    {
        private static int lastVersion;
        private readonly HashSet<CellData> evaluating = new HashSet<CellData>();

        internal int Version { get; private set; } = Interlocked.Increment(ref lastVersion);

        /// <summary>Makes every formula result out of date.</summary>
        internal void Changed()
        {
            Version = Interlocked.Increment(ref lastVersion);
        }

        internal void Recalculate(IEnumerable<SheetView> sheets)
        {
            foreach (SheetView sheet in sheets.ToList())
                foreach (CellData data in sheet.cells.Values.Where(d => d.Formula != null).ToList())
                    Result(sheet, data);
        }

        /// <summary>The formula's result for the current version (in a cycle: its last result).</summary>
        internal object Result(SheetView sheet, CellData data)
        {
            if (data.calcVersion == Version || !evaluating.Add(data)) return data.Value;
            try
            {
                data.Value = FormulaEngine.Evaluate(data.Formula, new Context(this, sheet));
                data.calcVersion = Version;
            }
            finally
            {
                evaluating.Remove(data);
            }
            return data.Value;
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
                object value = data.Formula != null ? calculation.Result(target, data) : data.Value;
                BaseCellType type = data.CellType as BaseCellType;
                if (type != null) value = type.Convert(value);
                double number;
                if (!(value is string) && !(value is double) && BaseCellType.TryGetNumber(value, out number)) return number;
                return value;
            }
        }
    }
}
