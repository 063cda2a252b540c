// Part of the stand-in for the FarPoint spreadsheet control: the enums and small settings
// classes of FarPoint.Win.Spread.
using System.Drawing;

namespace FarPoint.Win.Spread
{
    public enum CellHorizontalAlignment
    {
        General,
        Left,
        Center
    }

    public enum CellVerticalAlignment
    {
        General
    }

    public enum NoteStyle
    {
        PopupNote,
        StickyNote,
        PopupStickyNote,
        Hidden
    }

    public enum OperationMode
    {
        Normal
    }

    public enum SplitBoxPolicy
    {
        Always,
        Never
    }

    public enum TextTipPolicy
    {
        Off,
        Floating
    }

    public enum TabStripPolicy
    {
        AsNeeded,
        Never
    }

    public enum CursorType
    {
        ColumnResize
    }

    public enum GridLineType
    {
        Flat
    }

    public class GridLine
    {
        public GridLine(GridLineType type, Color color)
        {
            Type = type;
            Color = color;
        }

        internal GridLineType Type { get; }
        internal Color Color { get; }
    }

    /// <summary>Sort key of SheetView.SortRange: a column (or row) index and the direction.</summary>
    public class SortInfo
    {
        public SortInfo(int index, bool ascending)
        {
            Index = index;
            Ascending = ascending;
        }

        internal int Index { get; }
        internal bool Ascending { get; }
    }
}
