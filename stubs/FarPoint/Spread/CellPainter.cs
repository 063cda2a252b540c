// Part of the stand-in for the FarPoint spreadsheet control: paints a block of cells, the same on
// screen and on a printed page: back colours, borders, text as the cell type formats it, check
// boxes, buttons. The screen adds the grid lines, the shading of locked cells, the drop-down mark
// of combo cells and the mark of a note.
using System;
using System.Collections.Generic;
using System.Drawing;
using FarPoint.Win.Spread.CellType;

namespace FarPoint.Win.Spread
{
    internal static class CellPainter
    {
        /// <summary>
        /// Locked cells on a protected sheet always get this fixed grey on screen, while Spread
        /// takes the sheet's LockBackColor setting instead.
        /// </summary>
        internal static readonly Color LockedBackColor = Color.FromArgb(236, 236, 236);
        internal const int ComboButtonWidth = 14;

        /// <summary>Paints the cells of rows x cols; ys and xs hold their edges (one more than the indexes).</summary>
        internal static void Paint(Graphics g, SheetView sheet, IList<int> rows, IList<float> ys, IList<int> cols, IList<float> xs, Font defaultFont, bool screen, bool overflow)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < cols.Count; j++)
                {
                    RectangleF box = RectangleF.FromLTRB(xs[j], ys[i], xs[j + 1], ys[i + 1]);
                    Color back = BackOf(sheet, rows[i], cols[j], screen);
                    if (!back.IsEmpty)
                        using (Brush b = new SolidBrush(back)) g.FillRectangle(b, box);
                }
            }
            // On a printed page, grid lines here follow PrintInfo.ShowBorder in a fixed light
            // grey, while in Spread PrintInfo.ShowGrid decides printed grid lines and ShowBorder
            // the frame around the sheet.
            Color hGrid = screen ? sheet.HorizontalGridLine.Color : sheet.PrintInfo.ShowBorder ? Color.LightGray : Color.Empty;
            Color vGrid = screen ? sheet.VerticalGridLine.Color : hGrid;
            if (!hGrid.IsEmpty)
                using (Pen pen = new Pen(hGrid))
                    for (int i = 1; i <= rows.Count; i++) g.DrawLine(pen, xs[0], ys[i] - 1, xs[cols.Count] - 1, ys[i] - 1);
            if (!vGrid.IsEmpty)
                using (Pen pen = new Pen(vGrid))
                    for (int j = 1; j <= cols.Count; j++) g.DrawLine(pen, xs[j] - 1, ys[0], xs[j] - 1, ys[rows.Count] - 1);
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < cols.Count; j++)
                {
                    CellData data = sheet.Find(rows[i], cols[j]);
                    if (data == null) continue;
                    RectangleF box = RectangleF.FromLTRB(xs[j], ys[i], xs[j + 1], ys[i + 1]);
                    if (data.Border != null) DrawBorder(g, data.Border, box);
                    DrawContent(g, sheet, rows[i], cols, xs, j, box, data, defaultFont, screen, overflow);
                    if (screen && !string.IsNullOrEmpty(data.Note) && data.NoteStyle != NoteStyle.Hidden)
                    {
                        // The note mark is always filled red here and only the width of
                        // NoteIndicatorSize is used, while Spread also takes a per-cell
                        // NoteIndicatorColor.
                        float size = data.NoteIndicatorSize.IsEmpty ? 6 : data.NoteIndicatorSize.Width;
                        PointF[] mark = { new PointF(box.Right - size - 1, box.Top), new PointF(box.Right - 1, box.Top), new PointF(box.Right - 1, box.Top + size) };
                        g.FillPolygon(Brushes.Red, mark);
                    }
                }
            }
        }

        /// <summary>The colour a cell is filled with: its own (or its row's or column's), else grey when locked on a protected sheet (on screen), else white.</summary>
        internal static Color BackOf(SheetView sheet, int row, int col, bool screen)
        {
            Color back = sheet.GetBackColor(row, col);
            if (!back.IsEmpty) return back;
            if (screen && sheet.Protect && sheet.GetLocked(row, col)) return LockedBackColor;
            return screen ? Color.White : Color.Empty;
        }

        private static void DrawContent(Graphics g, SheetView sheet, int row, IList<int> cols, IList<float> xs, int j, RectangleF box, CellData data, Font defaultFont, bool screen, bool overflow)
        {
            int col = cols[j];
            Font font = data.Font ?? defaultFont;
            Color fore = data.ForeColor.IsEmpty ? Color.Black : data.ForeColor;
            RectangleF inner = RectangleF.Inflate(box, -2, -1);
            if (data.CellType is CheckBoxCellType)
            {
                float size = Math.Min(13, Math.Min(box.Width, box.Height) - 2);
                RectangleF check = new RectangleF(box.Left + (box.Width - size) / 2, box.Top + (box.Height - size) / 2, size, size);
                g.FillRectangle(Brushes.White, check);
                g.DrawRectangle(Pens.DimGray, check.X, check.Y, check.Width, check.Height);
                if (sheet.GetValue(row, col) is bool on && on)
                    using (Pen pen = new Pen(fore, 2))
                        g.DrawLines(pen, new[] { new PointF(check.Left + 2, check.Top + size / 2), new PointF(check.Left + size * 0.4f, check.Bottom - 3), new PointF(check.Right - 2, check.Top + 2) });
                return;
            }
            ButtonCellType button = data.CellType as ButtonCellType;
            if (button != null)
            {
                RectangleF face = RectangleF.Inflate(box, -1, -1);
                using (Brush b = new SolidBrush(button.ButtonColor)) g.FillRectangle(b, face);
                if (button.ShadowSize > 0)
                {
                    g.DrawLine(Pens.White, face.Left, face.Top, face.Right - 1, face.Top);
                    g.DrawLine(Pens.White, face.Left, face.Top, face.Left, face.Bottom - 1);
                    g.DrawLine(Pens.Gray, face.Left, face.Bottom - 1, face.Right - 1, face.Bottom - 1);
                    g.DrawLine(Pens.Gray, face.Right - 1, face.Top, face.Right - 1, face.Bottom - 1);
                }
                if (button.Picture != null)
                {
                    float h = Math.Min(face.Height - 2, button.Picture.Height), w = h * button.Picture.Width / Math.Max(1, button.Picture.Height);
                    g.DrawImage(button.Picture, face.Left + 2, face.Top + (face.Height - h) / 2, w, h);
                    inner = RectangleF.FromLTRB(face.Left + w + 4, inner.Top, inner.Right, inner.Bottom);
                }
                string caption = button.Text.Length > 0 ? button.Text : sheet.TextOf(row, col);
                using (Brush b = new SolidBrush(button.TextColor))
                using (StringFormat format = Format(CellHorizontalAlignment.Center, false, button.WordWrap))
                    g.DrawString(caption, font, b, inner, format);
                return;
            }
            if (screen && data.CellType is ComboBoxCellType && !(sheet.Protect && sheet.GetLocked(row, col)) && box.Width > ComboButtonWidth * 2)
            {
                RectangleF arrow = RectangleF.FromLTRB(box.Right - ComboButtonWidth - 1, box.Top + 1, box.Right - 1, box.Bottom - 1);
                g.FillRectangle(SystemBrushes.Control, arrow);
                g.DrawRectangle(SystemPens.ControlDark, arrow.X, arrow.Y, arrow.Width - 1, arrow.Height - 1);
                float cx = arrow.Left + arrow.Width / 2, cy = arrow.Top + arrow.Height / 2;
                g.FillPolygon(Brushes.Black, new[] { new PointF(cx - 3, cy - 1), new PointF(cx + 4, cy - 1), new PointF(cx + 0.5f, cy + 3) });
                inner.Width -= ComboButtonWidth;
            }
            string text = sheet.TextOf(row, col);
            if (text.Length == 0) return;
            TextCellType textType = data.CellType as TextCellType;
            bool wrap = textType != null && (textType.WordWrap || textType.Multiline);
            CellHorizontalAlignment align = data.HorizontalAlignment;
            bool right = align == CellHorizontalAlignment.General && (data.CellType is NumberCellType || data.CellType is CurrencyCellType || (!(sheet.GetValue(row, col) is string) && BaseCellType.TryGetNumber(sheet.GetValue(row, col), out _)));
            if (overflow && !wrap)
            {
                float need = g.MeasureString(text, font).Width + 4;
                int left = j, rightEnd = j;
                // Spill over empty neighbours: rightwards for left text, leftwards for right text, both ways when centred.
                while (inner.Width < need)
                {
                    bool grown = false;
                    if (!right && rightEnd + 1 < cols.Count && IsEmpty(sheet, row, cols[rightEnd + 1]))
                    {
                        rightEnd++;
                        inner.Width += xs[rightEnd + 1] - xs[rightEnd];
                        grown = true;
                    }
                    if ((right || align == CellHorizontalAlignment.Center) && inner.Width < need && left > 0 && IsEmpty(sheet, row, cols[left - 1]))
                    {
                        left--;
                        float w = xs[left + 1] - xs[left];
                        inner.X -= w;
                        inner.Width += w;
                        grown = true;
                    }
                    if (!grown) break;
                }
            }
            using (Brush b = new SolidBrush(fore))
            using (StringFormat format = Format(align, right, wrap))
                g.DrawString(text, font, b, inner, format);
        }

        private static bool IsEmpty(SheetView sheet, int row, int col)
        {
            CellData data = sheet.Find(row, col);
            return data == null || (!(data.CellType is CheckBoxCellType) && !(data.CellType is ButtonCellType) && sheet.TextOf(row, col).Length == 0);
        }

        private static StringFormat Format(CellHorizontalAlignment align, bool right, bool wrap)
        {
            StringFormat format = new StringFormat();
            format.Alignment = right ? StringAlignment.Far : align == CellHorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.None;
            if (!wrap) format.FormatFlags |= StringFormatFlags.NoWrap;
            return format;
        }

        private static void DrawBorder(Graphics g, FarPoint.Win.IBorder border, RectangleF box)
        {
            float l = box.Left, t = box.Top, r = box.Right - 1, b = box.Bottom - 1;
            switch (border)
            {
                case FarPoint.Win.ComplexBorder complex:
                    Side(g, complex.Left, l, t, l, b);
                    Side(g, complex.Top, l, t, r, t);
                    Side(g, complex.Right, r, t, r, b);
                    Side(g, complex.Bottom, l, b, r, b);
                    break;
                case FarPoint.Win.LineBorder line:
                    using (Pen pen = new Pen(line.Color, Math.Max(1, line.Thickness)))
                    {
                        if (line.Left) g.DrawLine(pen, l, t, l, b);
                        if (line.Top) g.DrawLine(pen, l, t, r, t);
                        if (line.Right) g.DrawLine(pen, r, t, r, b);
                        if (line.Bottom) g.DrawLine(pen, l, b, r, b);
                    }
                    break;
                case FarPoint.Win.BevelBorder bevel:
                    Color light = bevel.Type == FarPoint.Win.BevelBorderType.Raised ? bevel.Highlight : bevel.Shadow;
                    Color dark = bevel.Type == FarPoint.Win.BevelBorderType.Raised ? bevel.Shadow : bevel.Highlight;
                    using (Pen pen = new Pen(light))
                    {
                        g.DrawLine(pen, l, t, r, t);
                        g.DrawLine(pen, l, t, l, b);
                    }
                    using (Pen pen = new Pen(dark))
                    {
                        g.DrawLine(pen, l, b, r, b);
                        g.DrawLine(pen, r, t, r, b);
                    }
                    break;
            }
        }

        private static void Side(Graphics g, FarPoint.Win.ComplexBorderSide side, float x1, float y1, float x2, float y2)
        {
            if (side == null || side.Width <= 0) return;
            using (Pen pen = new Pen(side.Color, side.Width)) g.DrawLine(pen, x1, y1, x2, y2);
        }
    }
}
