// Part of the stand-in for the FarPoint spreadsheet control: the print settings of a sheet.
namespace FarPoint.Win.Spread
{
    public enum PrintOrientation
    {
        Auto,
        Portrait,
        Landscape
    }

    public enum Centering
    {
        None,
        Horizontal
    }

    /// <summary>Page margins, in hundredths of an inch.</summary>
    public class PrintMargin
    {
        public PrintMargin(int left, int top, int right, int bottom, int header, int footer)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            Header = header;
            Footer = footer;
        }

        internal int Left { get; }
        internal int Top { get; }
        internal int Right { get; }
        internal int Bottom { get; }
        public int Header { get; }
        public int Footer { get; }
    }

    public class PrintInfo
    {
        public PrintMargin Margin { get; set; } = new PrintMargin(50, 50, 50, 50, 0, 0);
        public string Footer { get; set; } = string.Empty;
        public Centering Centering { get; set; }
        public bool ShowBorder { get; set; } = true;
        public PrintOrientation Orientation { get; set; }

        /// <summary>The print scale of the sheet's Excel page setup, in percent.</summary>
        internal int Scale { get; set; } = 100;

        /// <summary>Whether the Excel page setup fits the sheet to FitWidth pages wide and FitHeight tall (0: as many as it takes).</summary>
        internal bool FitToPage { get; set; }
        internal int FitWidth { get; set; }
        internal int FitHeight { get; set; }

        internal PrintInfo Clone()
        {
            return (PrintInfo)MemberwiseClone();
        }
    }
}
