// Part of the stand-in for the FarPoint spreadsheet control: StyleInfo (a cell's looks, as read by
// GetStyleInfo and written by SetStyleInfo), the sheet's headers and its models.
using System.Drawing;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread
{
    public class StyleInfo
    {
        // Which of BackColor, Font, Border, HorizontalAlignment, VerticalAlignment were given.
        internal readonly bool[] isSet = new bool[5];
        private Color backColor;
        private Font font;
        private FarPoint.Win.IBorder border;
        private CellHorizontalAlignment horizontalAlignment;
        private CellVerticalAlignment verticalAlignment;

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; isSet[0] = true; }
        }

        public Font Font
        {
            get { return font; }
            set { font = value; isSet[1] = true; }
        }

        public FarPoint.Win.IBorder Border
        {
            get { return border; }
            set { border = value; isSet[2] = true; }
        }

        public CellHorizontalAlignment HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set { horizontalAlignment = value; isSet[3] = true; }
        }

        public CellVerticalAlignment VerticalAlignment
        {
            get { return verticalAlignment; }
            set { verticalAlignment = value; isSet[4] = true; }
        }

        public Color NoteIndicatorColor { get; set; } = Color.Red;

        /// <summary>Name of the style this one is based on.</summary>
        public string Parent { get; set; }
    }

    /// <summary>Row header, column header, column footer or filter bar of a sheet.</summary>
    public class SheetHeader
    {
        public bool Visible { get; set; } = true;
        public StyleInfo DefaultStyle { get; } = new StyleInfo();
        public HeaderColumns Columns { get; } = new HeaderColumns();
    }

    public class HeaderColumns
    {
        public HeaderColumn Default { get; } = new HeaderColumn();
    }

    public class HeaderColumn
    {
        public bool Resizable { get; set; } = true;
    }

    public class SheetModels
    {
        internal SheetModels(SheetView sheet)
        {
            Style = new DefaultSheetStyleModel(sheet);
        }

        public ISheetStyleModel Style { get; }
    }
}
