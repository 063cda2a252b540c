// Part of the stand-in for the FarPoint spreadsheet control: Cell, Row and Column are handles on
// the sheet's store (a Cell may span a block: what is set goes to every cell of it, what is read
// comes from its first cell); Cells, Rows and Columns hand them out.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    public class Cells
    {
        private readonly SheetView sheet;

        internal Cells(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public Cell this[int row, int column]
        {
            get { return this[row, column, row, column]; }
        }

        public Cell this[int row, int column, int row2, int column2]
        {
            get
            {
                if (row < 0 || column < 0) throw new ArgumentOutOfRangeException(row < 0 ? "row" : "column");
                return new Cell(sheet, row, column, row2, column2);
            }
        }
    }

    public class Cell
    {
        private readonly SheetView sheet;
        private readonly int row, column, row2, column2;

        internal Cell(SheetView sheet, int row, int column, int row2, int column2)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.row2 = row2;
            this.column2 = column2;
        }

        private void Each(Action<int, int> set)
        {
            for (int r = row; r <= row2; r++)
                for (int c = column; c <= column2; c++)
                    set(r, c);
        }

        private CellData First
        {
            get { return sheet.Find(row, column); }
        }

        public Row Row
        {
            get { return sheet.Rows[row]; }
        }

        public Column Column
        {
            get { return sheet.Columns[column]; }
        }

        public object Value
        {
            get { return sheet.GetValue(row, column); }
            set { Each((r, c) => sheet.SetValue(r, c, value)); }
        }

        /// <summary>The value as shown, formatted by the cell type; a Text set is parsed back into the Value.</summary>
        public string Text
        {
            get { return sheet.TextOf(row, column); }
            set { Each((r, c) => sheet.SetText(r, c, value)); }
        }

        public string Formula
        {
            get { return First?.Formula ?? string.Empty; }
            set { Each((r, c) => sheet.SetFormula(r, c, value)); }
        }

        public bool Locked
        {
            get { return sheet.GetLocked(row, column); }
            set { Each((r, c) => sheet.Data(r, c).Locked = value); }
        }

        public ICellType CellType
        {
            get { return First?.CellType; }
            set { Each((r, c) => sheet.Data(r, c).CellType = value); }
        }

        /// <summary>The cell type that edits the cell.</summary>
        public ICellType Editor
        {
            get { return CellType; }
        }

        public Color BackColor
        {
            get { return sheet.GetBackColor(row, column); }
            set { Each((r, c) => sheet.Data(r, c).BackColor = value); }
        }

        public Color ForeColor
        {
            get { return First?.ForeColor ?? Color.Empty; }
            set { Each((r, c) => sheet.Data(r, c).ForeColor = value); }
        }

        public string Note
        {
            get { return First?.Note ?? string.Empty; }
            set { Each((r, c) => sheet.Data(r, c).Note = value); }
        }

        public NoteStyle NoteStyle
        {
            get { return First?.NoteStyle ?? NoteStyle.PopupNote; }
            set { Each((r, c) => sheet.Data(r, c).NoteStyle = value); }
        }

        public Size NoteIndicatorSize
        {
            get { return First?.NoteIndicatorSize ?? Size.Empty; }
            set { Each((r, c) => sheet.Data(r, c).NoteIndicatorSize = value); }
        }

        public CellHorizontalAlignment HorizontalAlignment
        {
            get { return First?.HorizontalAlignment ?? CellHorizontalAlignment.General; }
            set { Each((r, c) => sheet.Data(r, c).HorizontalAlignment = value); }
        }

        public FarPoint.Win.IBorder Border
        {
            get { return First?.Border; }
            set { Each((r, c) => sheet.Data(r, c).Border = value); }
        }

        public bool CanFocus
        {
            get { return First?.CanFocus ?? true; }
            set { Each((r, c) => sheet.Data(r, c).CanFocus = value); }
        }

        public void ResetValue()
        {
            Value = null;
        }

        public void ResetText()
        {
            Value = null;
        }

        /// <summary>Drops the formula; its last result stays as a plain value.</summary>
        public void ResetFormula()
        {
            Formula = null;
        }

        public void ResetCellType()
        {
            CellType = null;
        }

        public void ResetNote()
        {
            Note = null;
        }

        public void ResetBackColor()
        {
            BackColor = Color.Empty;
        }
    }

    public class Rows
    {
        private readonly SheetView sheet;

        internal Rows(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public Row this[int index]
        {
            get { return this[index, index]; }
        }

        public Row this[int index, int index2]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                return new Row(sheet, index, index2);
            }
        }

        public int Count
        {
            get { return sheet.RowCount; }
            set { sheet.RowCount = value; }
        }

        /// <summary>Inserts count rows before index; the cells below and the formulas' references move down.</summary>
        public void Add(int index, int count)
        {
            sheet.Shift(true, index, count);
        }

        /// <summary>Deletes count rows from index; the cells below and the formulas' references move up.</summary>
        public void Remove(int index, int count)
        {
            sheet.Shift(true, index, -count);
        }
    }

    public class Row
    {
        private readonly SheetView sheet;
        private readonly int index, index2;

        internal Row(SheetView sheet, int index, int index2)
        {
            this.sheet = sheet;
            this.index = index;
            this.index2 = index2;
        }

        private void Each(Action<AxisData> set)
        {
            for (int i = index; i <= index2; i++)
                set(sheet.Axis(true, i, true));
        }

        private AxisData First
        {
            get { return sheet.Axis(true, index, false); }
        }

        public int Index
        {
            get { return index; }
        }

        public bool Visible
        {
            get { return First?.Visible ?? true; }
            set { Each(a => a.Visible = value); }
        }

        public float Height
        {
            get { return First != null && First.Size >= 0 ? First.Size : SheetView.DefaultRowHeight; }
            set { Each(a => a.Size = value); }
        }

        public bool Locked
        {
            get { return First?.Locked ?? false; }
            set { Each(a => a.Locked = value); }
        }

        public Color BackColor
        {
            get { return First?.BackColor ?? Color.Empty; }
            set { Each(a => a.BackColor = value); }
        }

        /// <summary>The height the row's texts need, wrapped to their column widths where the cell type wraps.</summary>
        public float GetPreferredHeight()
        {
            float height = SheetView.DefaultRowHeight;
            foreach (var p in sheet.cells.Where(p => SheetView.RowOf(p.Key) == index).ToList())
            {
                int col = SheetView.ColOf(p.Key);
                string text = sheet.TextOf(index, col);
                if (text.Length == 0) continue;
                TextCellType textType = p.Value.CellType as TextCellType;
                bool wrap = textType != null && (textType.WordWrap || textType.Multiline);
                Font font = p.Value.Font ?? Control.DefaultFont;
                TextFormatFlags flags = wrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
                Size size = TextRenderer.MeasureText(text, font, new Size((int)sheet.Columns[col].Width, int.MaxValue), flags);
                height = Math.Max(height, size.Height + 4);
            }
            return height;
        }
    }

    public class Columns
    {
        private readonly SheetView sheet;

        internal Columns(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public Column this[int index]
        {
            get
            {
                if (index < 0) throw new ArgumentOutOfRangeException("index");
                return new Column(sheet, index);
            }
        }

        public Column Get(int index)
        {
            return this[index];
        }

        public int Count
        {
            get { return sheet.ColumnCount; }
            set { sheet.ColumnCount = value; }
        }

        public void Add(int index, int count)
        {
            sheet.Shift(false, index, count);
        }

        public void Remove(int index, int count)
        {
            sheet.Shift(false, index, -count);
        }
    }

    public class Column
    {
        private readonly SheetView sheet;
        private readonly int index;

        internal Column(SheetView sheet, int index)
        {
            this.sheet = sheet;
            this.index = index;
        }

        private AxisData Data
        {
            get { return sheet.Axis(false, index, true); }
        }

        public int Index
        {
            get { return index; }
        }

        public float Width
        {
            get { AxisData a = sheet.Axis(false, index, false); return a != null && a.Size >= 0 ? a.Size : SheetView.DefaultColumnWidth; }
            set { Data.Size = value; }
        }

        public bool Visible
        {
            get { return sheet.Axis(false, index, false)?.Visible ?? true; }
            set { Data.Visible = value; }
        }

        public bool Locked
        {
            get { return sheet.Axis(false, index, false)?.Locked ?? false; }
            set { Data.Locked = value; }
        }

        public Color BackColor
        {
            get { return sheet.Axis(false, index, false)?.BackColor ?? Color.Empty; }
            set { Data.BackColor = value; }
        }
    }
}
