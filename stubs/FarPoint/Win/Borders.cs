// Part of the stand-in for the FarPoint spreadsheet control: cell borders and look settings
// (namespace FarPoint.Win).
using System.Drawing;

namespace FarPoint.Win
{
    /// <summary>A cell border: BevelBorder, LineBorder or ComplexBorder.</summary>
    public interface IBorder
    {
    }

    public enum BevelBorderType
    {
        Raised,
        Lowered
    }

    public class BevelBorder : IBorder
    {
        public BevelBorder(BevelBorderType type, Color highlight, Color shadow)
        {
            Type = type;
            Highlight = highlight;
            Shadow = shadow;
        }

        internal BevelBorderType Type { get; }
        internal Color Highlight { get; }
        internal Color Shadow { get; }
    }

    public class LineBorder : IBorder
    {
        public LineBorder(Color color, int thickness, bool left, bool top, bool right, bool bottom)
        {
            Color = color;
            Thickness = thickness;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        internal Color Color { get; }
        internal int Thickness { get; }
        internal bool Left { get; }
        internal bool Top { get; }
        internal bool Right { get; }
        internal bool Bottom { get; }
    }

    /// <summary>One side of a ComplexBorder.</summary>
    public class ComplexBorderSide
    {
        /// <summary>
        /// The constructor is internal in this stub, so only this assembly can make a side;
        /// FarPoint's ComplexBorderSide has public constructors.
        /// </summary>
        internal ComplexBorderSide(Color color, int width)
        {
            Color = color;
            Width = width;
        }

        public Color Color { get; }
        public int Width { get; }
    }

    /// <summary>A border whose four sides differ (as read from a workbook).</summary>
    public class ComplexBorder : IBorder
    {
        /// <summary>
        /// Internal in this stub, so only this assembly can build one; FarPoint's ComplexBorder
        /// constructors are public.
        /// </summary>
        internal ComplexBorder(ComplexBorderSide left, ComplexBorderSide top, ComplexBorderSide right, ComplexBorderSide bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public ComplexBorderSide Left { get; }
        public ComplexBorderSide Top { get; }
        public ComplexBorderSide Right { get; }
        public ComplexBorderSide Bottom { get; }
    }

    public enum VisualStyles
    {
        Auto,
        Off
    }
}
