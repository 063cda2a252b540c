// Part of the stand-in for the FarPoint spreadsheet control: what one cell, row or column holds
// in the sheet model.
using System.Drawing;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    internal sealed class CellData
    {
        public object Value;
        public string Formula;
        public bool? Locked;
        public ICellType CellType;
        public Color BackColor;
        public Color ForeColor;
        public string Note;
        public NoteStyle NoteStyle;
        public Size NoteIndicatorSize;
        public CellHorizontalAlignment HorizontalAlignment;
        public CellVerticalAlignment VerticalAlignment;
        public FarPoint.Win.IBorder Border;
        public Font Font;
        public bool CanFocus = true;
        // Calculation version of the formula's result in Value.
        public int calcVersion;

        public bool HasData
        {
            get { return Value != null || Formula != null; }
        }

        public CellData Clone()
        {
            return (CellData)MemberwiseClone();
        }
    }

    internal sealed class AxisData
    {
        public bool Visible = true;
        public float Size = -1;
        public bool? Locked;
        public Color BackColor;
        public bool PageBreak;

        public AxisData Clone()
        {
            return (AxisData)MemberwiseClone();
        }
    }
}
