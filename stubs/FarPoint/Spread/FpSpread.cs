// Part of the stand-in for the FarPoint spreadsheet control: FpSpread, the control that holds the
// sheets, their tab strip, the Excel import/export and printing; the program hosts it on its forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Excel;

namespace FarPoint.Win.Spread
{
    public delegate void ChangeEventHandler(object sender, ChangeEventArgs e);
    public delegate void EditorNotifyEventHandler(object sender, EditorNotifyEventArgs e);
    public delegate void LeaveCellEventHandler(object sender, LeaveCellEventArgs e);
    public delegate void EnterCellEventHandler(object sender, EnterCellEventArgs e);
    public delegate void CellClickEventHandler(object sender, CellClickEventArgs e);

    /// <summary>The sheet and cell (0-based) of a cell event.</summary>
    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(SheetView view, int row, int column)
        {
            View = view;
            Row = row;
            Column = column;
        }

        public SheetView View { get; }
        public int Row { get; }
        public int Column { get; }
    }

    public class ChangeEventArgs : CellEventArgs
    {
        public ChangeEventArgs(SheetView view, int row, int column) : base(view, row, column) { }
    }

    public class EditorNotifyEventArgs : CellEventArgs
    {
        public EditorNotifyEventArgs(SheetView view, int row, int column) : base(view, row, column) { }

        public bool Cancel { get; set; }
    }

    public class LeaveCellEventArgs : CellEventArgs
    {
        public LeaveCellEventArgs(SheetView view, int row, int column, int newRow, int newColumn) : base(view, row, column)
        {
            NewRow = newRow;
            NewColumn = newColumn;
        }

        public int NewRow { get; }
        public int NewColumn { get; }
        public bool Cancel { get; set; }
    }

    public class EnterCellEventArgs : CellEventArgs
    {
        public EnterCellEventArgs(SheetView view, int row, int column) : base(view, row, column) { }
    }

    public class CellClickEventArgs : CellEventArgs
    {
        public CellClickEventArgs(SheetView view, int row, int column, MouseButtons button) : base(view, row, column)
        {
            Button = button;
        }

        public MouseButtons Button { get; }
    }

    public partial class FpSpread : Control, ISupportInitialize
    {
        internal readonly Calculation calculation = new Calculation();
        private int activeSheetIndex;
        private int layoutSuspended;
        private readonly Dictionary<CursorType, Cursor> cursors = new Dictionary<CursorType, Cursor>();

        public FpSpread()
        {
            Sheets = new SheetViewCollection(this);
            TabStrip = new TabStrip(this);
            InitScreen();
        }

        public SheetViewCollection Sheets { get; }
        public TabStrip TabStrip { get; }

        public int ActiveSheetIndex
        {
            get { return activeSheetIndex; }
            set
            {
                if (activeSheetIndex == value) return;
                CancelEdit();
                activeSheetIndex = value;
                ActiveSheetChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public SheetView ActiveSheet
        {
            get { return activeSheetIndex >= 0 && activeSheetIndex < Sheets.Count ? Sheets[activeSheetIndex] : null; }
        }

        // Behaviour and look settings (kept for the on-screen part).
        public bool AllowCellOverflow { get; set; }
        public bool AllowEditOverflow { get; set; }
        public bool AllowColumnMove { get; set; }
        public bool AllowRowMove { get; set; }
        public bool AllowDragDrop { get; set; }
        public bool AllowSheetMove { get; set; }
        public bool AllowUserFormulas { get; set; }
        public bool EditModePermanent { get; set; }
        public bool EditModeReplace { get; set; }
        public bool SkipMouseProcessing { get; set; }
        public bool TabStripInsertTab { get; set; } = true;
        public TextTipPolicy TextTipPolicy { get; set; }
        public SplitBoxPolicy RowSplitBoxPolicy { get; set; }
        public SplitBoxPolicy ColumnSplitBoxPolicy { get; set; }
        public TabStripPolicy TabStripPolicy { get; set; }
        public FarPoint.Win.VisualStyles VisualStyles { get; set; }
        public BorderStyle BorderStyle { get; set; } = BorderStyle.Fixed3D;
        public int VerticalScrollBarSmallChange { get; set; } = 1;
        public int HorizontalScrollBarSmallChange { get; set; } = 1;
        public object InterfaceRenderer { get; set; }
        public object FocusRenderer { get; set; }

        public void SetCursor(CursorType type, Cursor cursor)
        {
            cursors[type] = cursor;
        }

        public event ChangeEventHandler Change;
        public event EditorNotifyEventHandler EditChange;
        public event LeaveCellEventHandler LeaveCell;
        public event EnterCellEventHandler EnterCell;
        public event CellClickEventHandler CellClick;
        public event EditorNotifyEventHandler ButtonClicked;
        public event EditorNotifyEventHandler SubEditorOpening;
        public event EventHandler ActiveSheetChanged;

        /// <summary>True between SuspendLayout and the matching ResumeLayout.</summary>
        public bool IsLayoutSuspended
        {
            get { return layoutSuspended > 0; }
        }

        public new void SuspendLayout()
        {
            layoutSuspended++;
            base.SuspendLayout();
        }

        public new void ResumeLayout()
        {
            ResumeLayout(true);
        }

        public new void ResumeLayout(bool performLayout)
        {
            if (layoutSuspended > 0) layoutSuspended--;
            base.ResumeLayout(performLayout);
            if (layoutSuspended == 0) Invalidate();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>Finds text in a block of a sheet, row by row from the start cell; gives the found cell's text, or "" with -1 in row and column.</summary>
        public string Search(int sheetIndex, string searchString, bool matchCase, bool exactMatch, bool useWildCards, bool byColumns, int startRow, int startColumn, int endRow, int endColumn, ref int rowFound, ref int columnFound)
        {
            SheetView sheet = Sheets[sheetIndex];
            string pattern = useWildCards
                ? "^" + System.Text.RegularExpressions.Regex.Escape(searchString).Replace("\\*", ".*").Replace("\\?", ".") + (exactMatch ? "$" : "")
                : null;
            int outerStart = byColumns ? startColumn : startRow, outerEnd = byColumns ? endColumn : endRow;
            int innerStart = byColumns ? startRow : startColumn, innerEnd = byColumns ? endRow : endColumn;
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = outerStart; i <= outerEnd; i++)
            {
                for (int j = innerStart; j <= innerEnd; j++)
                {
                    int r = byColumns ? j : i, c = byColumns ? i : j;
                    string text = sheet.TextOf(r, c);
                    bool hit = pattern != null
                        ? System.Text.RegularExpressions.Regex.IsMatch(text, pattern, matchCase ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                        : exactMatch ? string.Equals(text, searchString, comparison) : text.IndexOf(searchString, comparison) >= 0;
                    if (hit)
                    {
                        rowFound = r;
                        columnFound = c;
                        return text;
                    }
                }
            }
            rowFound = -1;
            columnFound = -1;
            return string.Empty;
        }

        public void SetPrintInfo(PrintInfo printInfo, int sheetIndex)
        {
            Sheets[sheetIndex].PrintInfo = printInfo;
        }
    }
}
