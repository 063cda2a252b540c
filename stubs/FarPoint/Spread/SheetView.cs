// Part of the stand-in for the FarPoint spreadsheet control: SheetView, one sheet of the spread,
// a sparse store of cells with their rows and columns. Rows and columns added or removed move the
// cells and the references of every formula; formula cells show their computed result.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread
{
    public class SheetView : ISupportInitialize
    {
        internal Dictionary<long, CellData> cells = new Dictionary<long, CellData>();
        internal Dictionary<int, AxisData> rowData = new Dictionary<int, AxisData>();
        internal Dictionary<int, AxisData> colData = new Dictionary<int, AxisData>();
        internal FpSpread owner;
        internal Color tabBackColor;
        private int changes, extentChanges = -1;
        private Size extent;
        private Calculation ownCalculation = new Calculation();
        private string sheetName;
        private bool autoCalculation;
        private int rowCount;
        private int columnCount;
        private bool visible;
        // First row and column shown on screen.
        internal int topRow, leftColumn;

        internal const float DefaultRowHeight = 20f;
        internal const float DefaultColumnWidth = 60f;

        public SheetView()
        {
            SetAccessors();
            Reset();
        }

        public Cells Cells { get; private set; }
        public Rows Rows { get; private set; }
        public Columns Columns { get; private set; }
        public SheetModels Models { get; private set; }

        /// <summary>The spread this sheet belongs to (null while it stands alone).</summary>
        public FpSpread FpSpread
        {
            get { return owner; }
        }

        public string SheetName
        {
            get { return sheetName; }
            set { sheetName = value; Touch(); }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; Dirty(); }
        }

        public bool Protect { get; set; }

        /// <summary>While on, formula cells are recomputed when read after a change; turning it on or off computes them now.</summary>
        public bool AutoCalculation
        {
            get { return autoCalculation; }
            set
            {
                // Results pending when it goes off are those of the data so far.
                if (value || autoCalculation) Calc.Recalculate(new[] { this });
                autoCalculation = value;
            }
        }

        public int RowCount
        {
            get { return rowCount; }
            set { SetCount(true, value); }
        }

        public int ColumnCount
        {
            get { return columnCount; }
            set { SetCount(false, value); }
        }

        /// <summary>One past the last row that holds a value or a formula.</summary>
        public int NonEmptyRowCount
        {
            get { return NonEmptyExtent().Width; }
        }

        /// <summary>One past the last column that holds a value or a formula.</summary>
        public int NonEmptyColumnCount
        {
            get { return NonEmptyExtent().Height; }
        }

        // (rows, columns) in use, kept until the next change (loops test them at every step).
        private Size NonEmptyExtent()
        {
            if (extentChanges != changes)
            {
                int rows = 0, columns = 0;
                foreach (var p in cells)
                {
                    if (!p.Value.HasData) continue;
                    rows = Math.Max(rows, RowOf(p.Key) + 1);
                    columns = Math.Max(columns, ColOf(p.Key) + 1);
                }
                extent = new Size(rows, columns);
                extentChanges = changes;
            }
            return extent;
        }

        public int ActiveRowIndex { get; set; }
        public int ActiveColumnIndex { get; set; }

        public Cell ActiveCell
        {
            get { return Cells[ActiveRowIndex, ActiveColumnIndex]; }
        }

        public Row ActiveRow
        {
            get { return Rows[ActiveRowIndex]; }
        }

        public Column ActiveColumn
        {
            get { return Columns[ActiveColumnIndex]; }
        }

        public void SetActiveCell(int row, int column)
        {
            ActiveRowIndex = row;
            ActiveColumnIndex = column;
            Dirty();
        }

        // Looks of the sheet, kept for the painting.
        public SheetHeader RowHeader { get; private set; }
        public SheetHeader ColumnHeader { get; private set; }
        public SheetHeader ColumnFooter { get; private set; }
        public SheetHeader FilterBar { get; private set; }
        public StyleInfo DefaultStyle { get; private set; }
        public StyleInfo SheetCornerStyle { get; private set; }
        public StyleInfo ColumnFooterSheetCornerStyle { get; private set; }
        public StyleInfo FilterBarHeaderStyle { get; private set; }
        public GridLine HorizontalGridLine { get; set; }
        public GridLine VerticalGridLine { get; set; }
        public Color GrayAreaBackColor { get; set; }
        public OperationMode OperationMode { get; set; }
        public ReferenceStyle ReferenceStyle { get; set; }
        public PrintInfo PrintInfo { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        /// <summary>Empties the sheet and puts every setting back to its default.</summary>
        public void Reset()
        {
            cells.Clear();
            rowData.Clear();
            colData.Clear();
            sheetName = "Sheet1";
            Visible = true;
            Protect = true;
            autoCalculation = true;
            rowCount = 500;
            columnCount = 26;
            ActiveRowIndex = 0;
            ActiveColumnIndex = 0;
            tabBackColor = Color.Empty;
            RowHeader = new SheetHeader();
            ColumnHeader = new SheetHeader();
            ColumnFooter = new SheetHeader { Visible = false };
            FilterBar = new SheetHeader { Visible = false };
            DefaultStyle = new StyleInfo();
            SheetCornerStyle = new StyleInfo();
            ColumnFooterSheetCornerStyle = new StyleInfo();
            FilterBarHeaderStyle = new StyleInfo();
            HorizontalGridLine = new GridLine(GridLineType.Flat, Color.LightGray);
            VerticalGridLine = new GridLine(GridLineType.Flat, Color.LightGray);
            GrayAreaBackColor = Color.Gray;
            PrintInfo = new PrintInfo();
            Touch();
        }

        /// <summary>A copy of the sheet with its cells, rows and columns, belonging to no spread.</summary>
        public SheetView Clone()
        {
            SheetView copy = (SheetView)MemberwiseClone();
            copy.owner = null;
            copy.cells = cells.ToDictionary(p => p.Key, p => p.Value.Clone());
            copy.rowData = rowData.ToDictionary(p => p.Key, p => p.Value.Clone());
            copy.colData = colData.ToDictionary(p => p.Key, p => p.Value.Clone());
            copy.ownCalculation = new Calculation();
            copy.SetAccessors();
            copy.PrintInfo = PrintInfo.Clone();
            copy.Touch();
            return copy;
        }

        private void SetAccessors()
        {
            Cells = new Cells(this);
            Rows = new Rows(this);
            Columns = new Columns(this);
            Models = new SheetModels(this);
        }

        // ---- cell store ----

        internal static long Key(int row, int col)
        {
            return ((long)row << 32) | (uint)col;
        }

        internal static int RowOf(long key)
        {
            return (int)(key >> 32);
        }

        internal static int ColOf(long key)
        {
            return (int)(key & 0xFFFFFFFF);
        }

        internal CellData Find(int row, int col)
        {
            CellData data;
            cells.TryGetValue(Key(row, col), out data);
            return data;
        }

        internal CellData Data(int row, int col)
        {
            long key = Key(row, col);
            CellData data;
            if (!cells.TryGetValue(key, out data))
            {
                data = new CellData();
                cells[key] = data;
            }
            Dirty();
            return data;
        }

        internal AxisData Axis(bool rows, int index, bool create)
        {
            Dictionary<int, AxisData> map = rows ? rowData : colData;
            AxisData data;
            if (!map.TryGetValue(index, out data) && create)
            {
                data = new AxisData();
                map[index] = data;
            }
            if (create) Dirty();
            return data;
        }

        internal Calculation Calc
        {
            get { return owner != null ? owner.calculation : ownCalculation; }
        }

        internal IList<SheetView> Family
        {
            get { return owner != null ? owner.Sheets.list : new[] { this }; }
        }

        /// <summary>Marks the formulas of the spread for recalculation.</summary>
        internal void Touch()
        {
            changes++;
            Calc.Changed();
            Dirty();
        }

        /// <summary>Asks the spread showing the sheet to paint it again.</summary>
        internal void Dirty()
        {
            if (owner != null) owner.screenDirty = true;
        }

        internal object GetValue(int row, int col)
        {
            CellData data = Find(row, col);
            if (data == null) return null;
            if (data.Formula != null && AutoCalculation) Calc.Result(this, data);
            BaseCellType type = data.CellType as BaseCellType;
            return type != null ? type.Convert(data.Value) : data.Value;
        }

        internal void SetValue(int row, int col, object value)
        {
            CellData data = Data(row, col);
            BaseCellType type = data.CellType as BaseCellType;
            data.Value = type != null ? type.Convert(value) : value;
            Touch();
        }

        internal string TextOf(int row, int col)
        {
            CellData data = Find(row, col);
            if (data == null) return string.Empty;
            object value = GetValue(row, col);
            BaseCellType type = data.CellType as BaseCellType;
            return type != null ? type.Format(value) : BaseCellType.FormatGeneral(value);
        }

        internal void SetText(int row, int col, string text)
        {
            CellData data = Data(row, col);
            BaseCellType type = data.CellType as BaseCellType;
            if (string.IsNullOrEmpty(text)) data.Value = null;
            else data.Value = type != null ? type.Parse(text) : text;
            Touch();
        }

        internal void SetFormula(int row, int col, string formula)
        {
            if (formula != null && formula.StartsWith("=")) formula = formula.Substring(1);
            if (string.IsNullOrEmpty(formula))
            {
                CellData old = Find(row, col);
                if (old == null || old.Formula == null) return;
                // The last result stays as a plain value.
                if (AutoCalculation) Calc.Result(this, old);
                old.Formula = null;
            }
            else
                Data(row, col).Formula = formula;
            Touch();
        }

        internal bool GetLocked(int row, int col)
        {
            CellData data = Find(row, col);
            if (data != null && data.Locked.HasValue) return data.Locked.Value;
            AxisData r = Axis(true, row, false);
            if (r != null && r.Locked.HasValue) return r.Locked.Value;
            AxisData c = Axis(false, col, false);
            return c != null && c.Locked.HasValue && c.Locked.Value;
        }

        internal Color GetBackColor(int row, int col)
        {
            CellData data = Find(row, col);
            if (data != null && !data.BackColor.IsEmpty) return data.BackColor;
            AxisData r = Axis(true, row, false);
            if (r != null && !r.BackColor.IsEmpty) return r.BackColor;
            AxisData c = Axis(false, col, false);
            return c != null ? c.BackColor : Color.Empty;
        }

        // ---- sheet methods ----

        public string GetText(int row, int column)
        {
            return Cells[row, column].Text;
        }

        public void SetNote(int row, int column, string note)
        {
            Cells[row, column].Note = note;
        }

        public void SetRowVisible(int row, bool visible)
        {
            Rows[row].Visible = visible;
        }

        public void AddRows(int row, int count)
        {
            Rows.Add(row, count);
        }

        public void SetRowPageBreak(int row, bool pageBreak)
        {
            Axis(true, row, true).PageBreak = pageBreak;
        }

        /// <summary>Recomputes every formula of the spread now.</summary>
        public void Recalculate()
        {
            Calc.Recalculate(Family);
        }

        public void RecalculateAll()
        {
            // Here this does just what Recalculate does. In FarPoint, Recalculate computes only
            // the formulas that need it, while RecalculateAll computes all of them.
            Calc.Recalculate(Family);
        }

        public void SetArray(int row, int column, Array array)
        {
            if (array.Rank == 2)
            {
                for (int i = 0; i < array.GetLength(0); i++)
                    for (int j = 0; j < array.GetLength(1); j++)
                        SetValue(row + i, column + j, array.GetValue(i, j));
            }
            else
            {
                for (int j = 0; j < array.Length; j++)
                    SetValue(row, column + j, array.GetValue(j));
            }
        }

        /// <summary>Copies a block of cells (-1 for the column and count: whole rows); formulas move their relative references.</summary>
        public void CopyRange(int fromRow, int fromColumn, int toRow, int toColumn, int rowCount, int columnCount, bool dataOnly)
        {
            bool wholeRows = fromColumn < 0 || columnCount < 0;
            int c0 = wholeRows ? 0 : fromColumn;
            int tc0 = wholeRows ? 0 : toColumn;
            var source = cells.Where(p =>
            {
                int r = RowOf(p.Key), c = ColOf(p.Key);
                return r >= fromRow && r < fromRow + rowCount && (wholeRows || (c >= fromColumn && c < fromColumn + columnCount));
            }).Select(p => new KeyValuePair<long, CellData>(p.Key, p.Value.Clone())).ToList();
            for (int r = toRow; r < toRow + rowCount; r++)
            {
                foreach (long key in cells.Keys.Where(k => RowOf(k) == r && (wholeRows || (ColOf(k) >= toColumn && ColOf(k) < toColumn + columnCount))).ToList())
                {
                    if (dataOnly) { cells[key].Value = null; cells[key].Formula = null; }
                    else cells.Remove(key);
                }
            }
            int dr = toRow - fromRow, dc = tc0 - c0;
            foreach (var p in source)
            {
                int r = RowOf(p.Key) + dr, c = ColOf(p.Key) + dc;
                CellData target = dataOnly ? Data(r, c) : p.Value;
                target.Value = p.Value.Value;
                target.Formula = p.Value.Formula == null ? null : FormulaEngine.OffsetReferences(p.Value.Formula, dr, dc);
                cells[Key(r, c)] = target;
            }
            if (wholeRows && !dataOnly)
            {
                for (int i = 0; i < rowCount; i++)
                {
                    AxisData a = Axis(true, fromRow + i, false);
                    if (a != null) rowData[toRow + i] = a.Clone();
                    else rowData.Remove(toRow + i);
                }
            }
            Touch();
        }

        /// <summary>Sorts the rows (byRows) or columns of a block on the keys given.</summary>
        public void SortRange(int row, int column, int rowCount, int columnCount, bool byRows, SortInfo[] sortInfo)
        {
            if (AutoCalculation) Calc.Recalculate(new[] { this });
            int lineStart = byRows ? row : column, lineCount = byRows ? rowCount : columnCount;
            int crossStart = byRows ? column : row, crossCount = byRows ? columnCount : rowCount;
            var lines = new List<Dictionary<int, CellData>>();
            for (int i = 0; i < lineCount; i++)
            {
                var line = new Dictionary<int, CellData>();
                for (int j = 0; j < crossCount; j++)
                {
                    long key = byRows ? Key(lineStart + i, crossStart + j) : Key(crossStart + j, lineStart + i);
                    CellData data;
                    if (cells.TryGetValue(key, out data)) { line[crossStart + j] = data; cells.Remove(key); }
                }
                lines.Add(line);
            }
            var order = Enumerable.Range(0, lineCount).ToList();
            order.Sort((a, b) =>
            {
                foreach (SortInfo s in sortInfo)
                {
                    int cmp = CompareValues(KeyValue(lines[a], s.Index), KeyValue(lines[b], s.Index));
                    if (cmp != 0) return s.Ascending ? cmp : -cmp;
                }
                return a.CompareTo(b);
            });
            for (int i = 0; i < lineCount; i++)
            {
                int from = lineStart + order[i], to = lineStart + i;
                foreach (var p in lines[order[i]])
                {
                    CellData data = p.Value;
                    if (data.Formula != null) data.Formula = byRows ? FormulaEngine.OffsetReferences(data.Formula, to - from, 0) : FormulaEngine.OffsetReferences(data.Formula, 0, to - from);
                    cells[byRows ? Key(to, p.Key) : Key(p.Key, to)] = data;
                }
            }
            Touch();
        }

        private static object KeyValue(Dictionary<int, CellData> line, int index)
        {
            CellData data;
            return line.TryGetValue(index, out data) ? data.Value : null;
        }

        internal static int CompareValues(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : 1) : -1;
            double x, y;
            bool xn = BaseCellType.TryGetNumber(a is string ? null : a, out x), yn = BaseCellType.TryGetNumber(b is string ? null : b, out y);
            if (xn && yn) return x.CompareTo(y);
            if (xn != yn) return xn ? -1 : 1;
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        public void GetStyleInfo(int row, int column, StyleInfo style)
        {
            CellData data = Find(row, column);
            style.BackColor = GetBackColor(row, column);
            style.Font = data?.Font;
            style.Border = data?.Border;
            style.HorizontalAlignment = data != null ? data.HorizontalAlignment : CellHorizontalAlignment.General;
            style.VerticalAlignment = data != null ? data.VerticalAlignment : CellVerticalAlignment.General;
        }

        public void SetStyleInfo(int row, int column, StyleInfo style)
        {
            CellData data = Data(row, column);
            if (style.isSet[0]) data.BackColor = style.BackColor;
            if (style.isSet[1]) data.Font = style.Font;
            if (style.isSet[2]) data.Border = style.Border;
            if (style.isSet[3]) data.HorizontalAlignment = style.HorizontalAlignment;
            if (style.isSet[4]) data.VerticalAlignment = style.VerticalAlignment;
        }

        // ---- rows and columns ----

        private void SetCount(bool rows, int count)
        {
            if (rows) rowCount = count; else columnCount = count;
            foreach (long key in cells.Keys.Where(k => (rows ? RowOf(k) : ColOf(k)) >= count).ToList())
                cells.Remove(key);
            Touch();
        }

        /// <summary>Inserts (count &gt; 0) or deletes (count &lt; 0) rows or columns at index, moving the cells after them and every formula's references.</summary>
        internal void Shift(bool rows, int index, int count)
        {
            var moved = new Dictionary<long, CellData>();
            foreach (var p in cells)
            {
                int r = RowOf(p.Key), c = ColOf(p.Key);
                int at = rows ? r : c;
                if (count < 0 && at >= index && at < index - count) continue;
                if (at >= index) at += count;
                moved[rows ? Key(at, c) : Key(r, at)] = p.Value;
            }
            cells = moved;
            Dictionary<int, AxisData> axis = rows ? rowData : colData;
            var axisMoved = new Dictionary<int, AxisData>();
            foreach (var p in axis)
            {
                if (count < 0 && p.Key >= index && p.Key < index - count) continue;
                axisMoved[p.Key >= index ? p.Key + count : p.Key] = p.Value;
            }
            if (rows) { rowData = axisMoved; rowCount = Math.Max(0, rowCount + count); }
            else { colData = axisMoved; columnCount = Math.Max(0, columnCount + count); }
            foreach (SheetView sheet in Family)
                foreach (CellData data in sheet.cells.Values)
                    if (data.Formula != null)
                        data.Formula = FormulaEngine.ShiftReferences(data.Formula, sheet.SheetName, SheetName, rows, index, count);
            owner?.Shifted(this, rows, index);
            Touch();
        }
    }
}
