// Part of the stand-in for the FarPoint spreadsheet control: printing a sheet page by page. A page
// takes the visible rows and columns that fit its bounds (hundredths of an inch), a row page break
// starts a new page.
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
            return Bands(sheet, true, rect.Height).Count * Bands(sheet, false, rect.Width).Count;
        }

        /// <summary>The first row of every page after the first, on the sheet's own page size.</summary>
        public int[] GetRowPageBreaks(int sheetIndex, bool automatic)
        {
            SheetView sheet = Sheets[sheetIndex];
            PrintInfo info = sheet.PrintInfo;
            int pageHeight = info.Orientation == PrintOrientation.Landscape ? 850 : 1100;
            return Bands(sheet, true, pageHeight - info.Margin.Top - info.Margin.Bottom).Skip(1).Select(b => b[0]).ToArray();
        }

        /// <summary>Draws page (1-based) of a sheet: each visible cell's colour, text and grid.</summary>
        public void OwnerPrintDraw(Graphics g, Rectangle rect, int sheetIndex, int page)
        {
            SheetView sheet = Sheets[sheetIndex];
            List<int[]> rowBands = Bands(sheet, true, rect.Height), colBands = Bands(sheet, false, rect.Width);
            if (page < 1 || page > rowBands.Count * colBands.Count) return;
            int[] rows = rowBands[(page - 1) / colBands.Count], cols = colBands[(page - 1) % colBands.Count];
            float y = rect.Top;
            foreach (int r in rows)
            {
                float h = sheet.Rows[r].Height * PixelsToPage, x = rect.Left;
                foreach (int c in cols)
                {
                    float w = sheet.Columns[c].Width * PixelsToPage;
                    RectangleF box = new RectangleF(x, y, w, h);
                    Color back = sheet.GetBackColor(r, c);
                    if (!back.IsEmpty)
                        using (Brush b = new SolidBrush(back)) g.FillRectangle(b, box);
                    string text = sheet.TextOf(r, c);
                    if (text.Length > 0)
                    {
                        CellData data = sheet.Find(r, c);
                        Font font = data?.Font ?? DefaultFont;
                        using (Brush b = new SolidBrush(data != null && !data.ForeColor.IsEmpty ? data.ForeColor : Color.Black))
                            g.DrawString(text, font, b, box);
                    }
                    if (sheet.PrintInfo.ShowBorder) g.DrawRectangle(Pens.LightGray, x, y, w, h);
                    x += w;
                }
                y += h;
            }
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
