// A stand-in for the barcode component TBarCode5 (the COM control TBarCode5.ocx, used through its
// interop namespace TBARCODE5Lib), with the members the program calls. It draws a real Code 128
// barcode of Text into the given rectangle of a printed page; ZXing.Net does the encoding.
// Characters above 127 (the TCVN text of the program) are written with FNC4, as Code 128 does for
// extended ASCII. The stand-in knows no licence key, so LicenseMe accepts none: like the
// component without a licence, it draws in demo mode, with the word DEMO under the bars.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using ZXing;
using ZXing.Common;
using ZXing.OneD;

namespace TBARCODE5Lib
{
    public enum tag_BarCType
    {
        bcCode128 = 20
    }

    public enum tag_licKind
    {
        licSingle = 1,
        licSite = 2,
        licDeveloper = 3,
        licERP = 4
    }

    public enum tag_licProduct
    {
        lic1D = 1,
        lic2D = 2
    }

    public class TBarCode5Class
    {
        public tag_BarCType BarCode { get; set; }
        public string Text { get; set; } = string.Empty;

        /// <summary>Whether a licence was accepted; without one the barcode is drawn in demo mode.</summary>
        public bool Licensed { get; private set; }

        /// <summary>
        /// Registers a licence. The stand-in has no key to check one against, so it accepts none
        /// and stays in demo mode.
        /// </summary>
        public void LicenseMe(string licensee, tag_licKind kind, int count, string key, tag_licProduct product)
        {
            Licensed = false;
        }

        /// <summary>
        /// Draws the barcode of Text into the rectangle of the page, given in the printer's dots
        /// from the page's origin, as the component draws on a printer's device context. Under
        /// Mono a page has no printer device (its graphics measure in hundredths of an inch), so
        /// the dots are those of a 600 dpi printer, the device SpreadPrint2 lays the barcodes
        /// out for (x 1500-6000, y 50-470: the band above the sheet on an A4 page). No text, no
        /// barcode.
        /// </summary>
        public void BCDraw(Graphics g, int left, int top, int width, int height)
        {
            if (string.IsNullOrEmpty(Text)) return;
            GraphicsState state = g.Save();
            try
            {
                g.ResetTransform();
                g.PageUnit = GraphicsUnit.Display;
                g.ScaleTransform(100f / DotsPerInch, 100f / DotsPerInch);
                Draw(g, new Rectangle(left, top, width, height));
            }
            finally
            {
                g.Restore(state);
            }
        }

        private const float DotsPerInch = 600;

        private void Draw(Graphics g, Rectangle rect)
        {
            bool[] modules = Encode(Text);
            int textHeight = Licensed ? 0 : rect.Height / 5;
            float moduleWidth = (float)rect.Width / modules.Length;
            for (int i = 0; i < modules.Length; i++)
            {
                if (modules[i])
                    g.FillRectangle(Brushes.Black, rect.Left + i * moduleWidth, rect.Top, moduleWidth, rect.Height - textHeight);
            }
            if (!Licensed)
            {
                using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(1, textHeight * 0.8f), GraphicsUnit.Pixel))
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center })
                    g.DrawString("DEMO", font, Brushes.Black, new RectangleF(rect.Left, rect.Bottom - textHeight, rect.Width, textHeight), format);
            }
        }

        // ZXing's escape for the FNC4 code (internal to ZXing).
        private const char EscapeFnc4 = '\u00f4';

        /// <summary>The modules (true = bar) of the Code 128 symbol, quiet zones included.</summary>
        private static bool[] Encode(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                char b = c > 255 ? '?' : c;
                if (b > 127)
                    escaped.Append(EscapeFnc4).Append((char)(b - 128));
                else
                    escaped.Append(b);
            }
            BitMatrix matrix = new Code128Writer().encode(escaped.ToString(), BarcodeFormat.CODE_128, 0, 0);
            var modules = new bool[matrix.Width];
            for (int x = 0; x < matrix.Width; x++) modules[x] = matrix[x, 0];
            return modules;
        }
    }
}
