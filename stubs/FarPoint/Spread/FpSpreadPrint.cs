// Part of the stand-in for the FarPoint spreadsheet control: printing a sheet page by page. A page
// takes the visible rows and columns that fit its bounds (hundredths of an inch) at the sheet's
// print scale (its Excel page setup: a scale, or fit to so many pages wide and tall), a row page
// break starts a new page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FarPoint.Win.Spread
{
    public partial class FpSpread
    {
        private const float PixelsToPage = 100f / 96f;

        public int GetOwnerPrintPageCount(Graphics g, Rectangle rect, int sheetIndex)
        {
            SheetView sheet = Sheets[sheetIndex];
            float zoom = Zoom(sheet, rect.Width, rect.Height);
            return Bands(sheet, true, rect.Height / zoom).Count * Bands(sheet, false, rect.Width / zoom).Count;
        }

        /// <summary>The first row of every page after the first, on the sheet's own page size.</summary>
        public int[] GetRowPageBreaks(int sheetIndex, bool automatic)
        {
            SheetView sheet = Sheets[sheetIndex];
            PrintInfo info = sheet.PrintInfo;
            bool landscape = info.Orientation == PrintOrientation.Landscape;
            float pageWidth = (landscape ? 1100 : 850) - info.Margin.Left - info.Margin.Right;
            float pageHeight = (landscape ? 850 : 1100) - info.Margin.Top - info.Margin.Bottom;
            float zoom = Zoom(sheet, pageWidth, pageHeight);
            return Bands(sheet, true, pageHeight / zoom).Skip(1).Select(b => b[0]).ToArray();
        }

        /// <summary>Draws page (1-based) of a sheet with the screen's cell painter, centred across the page when the sheet's Centering asks.</summary>
        public void OwnerPrintDraw(Graphics g, Rectangle rect, int sheetIndex, int page)
        {
            SheetView sheet = Sheets[sheetIndex];
            float zoom = Zoom(sheet, rect.Width, rect.Height);
            List<int[]> rowBands = Bands(sheet, true, rect.Height / zoom), colBands = Bands(sheet, false, rect.Width / zoom);
            if (page < 1 || page > rowBands.Count * colBands.Count) return;
            int[] rows = rowBands[(page - 1) / colBands.Count], cols = colBands[(page - 1) % colBands.Count];
            List<float> ys = Edges(rows.Select(r => sheet.Rows[r].Height)), xs = Edges(cols.Select(c => sheet.Columns[c].Width));
            float left = rect.Left;
            if (sheet.PrintInfo.Centering == Centering.Horizontal) left += Math.Max(0, (rect.Width - xs[xs.Count - 1] * PixelsToPage * zoom) / 2);
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            g.TranslateTransform(left, rect.Top);
            g.ScaleTransform(PixelsToPage * zoom, PixelsToPage * zoom);
            CellPainter.Paint(g, sheet, rows, ys, cols, xs, Font, false, AllowCellOverflow);
            g.Restore(state);
        }

        /// <summary>
        /// The scale a sheet prints at on a page of this size: fitted to its pages wide and tall
        /// (never enlarged, in whole percents as Excel fits) when its page setup fits it to
        /// pages, else its print scale.
        /// </summary>
        private static float Zoom(SheetView sheet, float width, float height)
        {
            PrintInfo info = sheet.PrintInfo;
            if (!info.FitToPage) return info.Scale / 100f;
            float zoom = 1;
            if (info.FitWidth > 0) zoom = Math.Min(zoom, width * info.FitWidth / Length(sheet, false));
            if (info.FitHeight > 0) zoom = Math.Min(zoom, height * info.FitHeight / Length(sheet, true));
            return Math.Max(1, (float)Math.Floor(zoom * 100)) / 100;
        }

        /// <summary>The printed length of the visible rows (or columns) in use, in hundredths of an inch.</summary>
        private static float Length(SheetView sheet, bool rows)
        {
            float length = 0;
            int count = rows ? sheet.NonEmptyRowCount : sheet.NonEmptyColumnCount;
            for (int i = 0; i < count; i++)
            {
                AxisData axis = sheet.Axis(rows, i, false);
                if (axis == null || axis.Visible) length += (rows ? sheet.Rows[i].Height : sheet.Columns[i].Width) * PixelsToPage;
            }
            return Math.Max(1, length);
        }

        private static List<float> Edges(IEnumerable<float> sizes)
        {
            var edges = new List<float> { 0 };
            foreach (float size in sizes) edges.Add(edges[edges.Count - 1] + size);
            return edges;
        }

        /// <summary>The visible rows (or columns) in use, cut into runs that fit the length.</summary>
        private static List<int[]> Bands(SheetView sheet, bool rows, float length)
        {
            var bands = new List<int[]>();
            var band = new List<int>();
            float used = 0;
            int count = rows ? sheet.NonEmptyRowCount : sheet.NonEmptyColumnCount;
            for (int i = 0; i < count; i++)
            {
                AxisData axis = sheet.Axis(rows, i, false);
                if (axis != null && !axis.Visible) continue;
                float size = (rows ? sheet.Rows[i].Height : sheet.Columns[i].Width) * PixelsToPage;
                if (band.Count > 0 && (used + size > length || (rows && axis != null && axis.PageBreak)))
                {
                    bands.Add(band.ToArray());
                    band.Clear();
                    used = 0;
                }
                band.Add(i);
                used += size;
            }
            if (band.Count > 0 || bands.Count == 0) bands.Add(band.ToArray());
            return bands;
        }
    }
}
