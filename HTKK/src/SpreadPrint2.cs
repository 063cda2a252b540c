/*
 * Prints or previews a FarPoint spread through a PrintDocument, one spreadsheet page per printed
 * page, and stamps each printed page with Code 128 barcodes, a white copy of their text and a
 * "Trang n/total" label. The constructor prunes the spread to the sheets to print, sets their
 * margins and works out how many barcodes go on each page. PrintPreview then hooks
 * printDoc_QueryPageSettings, which sets the orientation from the current sheet, and
 * printDoc_PrintPage, which draws one page and moves the sheet and page cursors kept in the
 * instance fields. The static helpers prepare a report spread beforehand: inThongTinDL hides rows,
 * SetupPageBreak adds page breaks and fills heading cells by menu and period, and setMlNs writes
 * footers and margins. Every part reads the current declaration from WinSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Runtime.InteropServices;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
using TBARCODE5Lib;
using System.Xml;
using TAX.HTKK.Utilities;
namespace HTKK
{
    /// <summary>
    /// An instance serves one print run: its cursors are set only by the constructor and are
    /// advanced but never reset by the handlers, so a second run on the same instance would start
    /// where the first one stopped.
    /// </summary>
    public class SpreadPrint2
    {
        /// <summary>
        /// Public and shared with the caller; the constructor sets its printer name and
        /// PrintPreview subscribes this instance's handlers to it.
        /// </summary>
        public PrintDocument printDoc;
        /// <summary>
        /// The caller's own spread, from which the constructor has already removed sheets, so the
        /// sheet indexes used while printing count only the kept sheets.
        /// </summary>
        FpSpread winFpSpread;
        /// <summary>
        /// Index into winFpSpread.Sheets of the sheet being printed; printDoc_QueryPageSettings
        /// reads it before each page and printDoc_PrintPage moves it on after the last page of a
        /// sheet.
        /// </summary>
        int currentSheet;
        /// <summary>
        /// One-based page within the current sheet, handed to OwnerPrintDraw and set back to 1
        /// whenever currentSheet moves on.
        /// </summary>
        int currentPageOfSheet;
        /// <summary>
        /// Caller-given page count: the denominator of the page label and the divisor that spreads
        /// the barcodes over the pages.
        /// </summary>
        int totalPage;
        /// <summary>
        /// One-based page number across all sheets; it also advances on pages left out by
        /// lstPagePrint, so it stays comparable with the numbers in that list.
        /// </summary>
        int currentPage;
        /// <summary>
        /// Barcode texts taken in order, page after page; may be null, in which case
        /// numBarcodeEachPage is 0 and no barcode is drawn.
        /// </summary>
        string[] arrBarcode;
        /// <summary>
        /// One barcode object reused for every barcode: its Text is set just before each BCDraw.
        /// </summary>
        TBarCode5Class barcode5;
        /// <summary>
        /// Next entry of arrBarcode to draw; it runs on across pages, and only pages that are
        /// actually drawn move it forward.
        /// </summary>
        int currentIdxBarcode;
        /// <summary>
        /// Barcodes drawn on each printed page, the ceiling of arrBarcode.Length over totalPage.
        /// </summary>
        int numBarcodeEachPage;
        /// <summary>
        /// True sends the document straight to the printer; false opens the preview dialog instead.
        /// </summary>
        bool isPrint;

        /// <summary>
        /// Print position of each kept sheet mapped to the index that sheet had before the
        /// constructor removed sheets.
        /// </summary>
        private Dictionary<int, int> dicSheet = new Dictionary<int, int>();
        /// <summary>
        /// One-based overall page numbers to output; null or empty means every page.
        /// </summary>
        private List<int> lstPagePrint = new List<int>();
        /// <summary>
        /// Static, so each new instance overwrites these four sizes from its printer's paper, and
        /// rectPortrait and rectLandscape, being static too, follow the latest one.
        /// </summary>
        public static int LandscapeWidth { get; set; }
        public static int LandscapeHeight { get; set; }
        public static int PortraitWidth { get; set; }
        public static int PortraitHeight { get; set; }

        /// <summary>
        /// Drawing area for portrait pages: 30 in from the left, 85 down from the top, 30 off the
        /// right and 155 off the bottom. Paper of 827 x 1169 gives a rectangle at (30, 85) of 767 x
        /// 929.
        /// </summary>
        public static Rectangle rectPortrait
        {
            get
            {
                return new Rectangle(30, 85, PortraitWidth - 60, PortraitHeight - 240);
            }
        }
        /// <summary>
        /// Drawing area for landscape pages, with only 35 taken off the bottom instead of 155. The
        /// same paper turned, 1169 x 827, gives a rectangle at (30, 85) of 1109 x 707.
        /// </summary>
        public static Rectangle rectLandscape
        {
            get
            {
                return new Rectangle(30, 85, LandscapeWidth - 60, LandscapeHeight - (int)Math.Round(120.0, 0));
            }
        }

        /// <summary>
        /// Everything runs inside one try: a failure is logged and the instance is left with
        /// whatever fields were set before it. The constructor changes the caller's spread in place
        /// by removing sheets from it, and it expects WinSettings.ToKhaiInfo to be loaded already.
        /// </summary>
        public SpreadPrint2(FpSpread _winFpSpread, PrintDocument _printDoc, string _printerName, string[] _arrBarcode, int _totalPage, List<int> _lstPagePrint, bool _isPrint)
        {
            try
            {
                totalPage = _totalPage;
                currentPage = 1;
                printDoc = _printDoc;
                // Set before the page settings are read below, so the paper sizes and margins come
                // from the chosen printer rather than from the default one.
                printDoc.PrinterSettings.PrinterName = _printerName;
                // The default page bounds (its paper size: Mono's PageSettings.Bounds leaves the
                // margins out) are read once and reused for both orientations: the landscape
                // height is the portrait width and vice versa. For example, bounds of 827 x 1169
                // give portrait 827 x 1169 and landscape 1169 x 827.
                LandscapeHeight = PortraitWidth = printDoc.PrinterSettings.DefaultPageSettings.PaperSize.Width;
                LandscapeWidth = PortraitHeight = printDoc.PrinterSettings.DefaultPageSettings.PaperSize.Height;
                // Walks the sheets from the last to the first so that removing sheet i shifts only
                // sheets already visited; i then still lines up with the same index in
                // WinSettings.ToKhaiInfo.SheetInfos.
                List<int> lstSheetIdx = new List<int>();
                for (int i = _winFpSpread.Sheets.Count - 1; i >= 0; i--)
                {
                    // && binds tighter than ||, so a sheet goes when it has no usable SheetInfo
                    // and is not named "header", or whenever it is hidden. A visible "Header"
                    // sheet with no SheetInfo stays, while a hidden one is removed.
                    if ((i >= WinSettings.ToKhaiInfo.SheetInfos.Count
                        || WinSettings.ToKhaiInfo.SheetInfos[i] == null
                        || WinSettings.ToKhaiInfo.SheetInfos[i].IsEmptySheet)
                        && !_winFpSpread.Sheets[i].SheetName.ToLower().Equals("header")
                       || !_winFpSpread.Sheets[i].Visible)
                        _winFpSpread.Sheets.RemoveAt(i);
                    else
                    {
                        // Each kept sheet takes the printer's default left, top, right and bottom
                        // margins but keeps its own header and footer margins.
                        _winFpSpread.Sheets[i].PrintInfo.Margin = new PrintMargin(printDoc.PrinterSettings.DefaultPageSettings.Margins.Left, printDoc.PrinterSettings.DefaultPageSettings.Margins.Top, printDoc.PrinterSettings.DefaultPageSettings.Margins.Right, printDoc.PrinterSettings.DefaultPageSettings.Margins.Bottom, _winFpSpread.Sheets[i].PrintInfo.Margin.Header, _winFpSpread.Sheets[i].PrintInfo.Margin.Footer);
                        lstSheetIdx.Add(i);
                    }
                }

                // lstSheetIdx was filled from the last sheet down, so it is read backwards to give
                // print order. For kept sheets 0, 2 and 5, lstSheetIdx is [5, 2, 0] and dicSheet
                // becomes {0:0, 1:2, 2:5}.
                for (int i = 0; i < lstSheetIdx.Count; i++)
                    dicSheet.Add(i, lstSheetIdx[lstSheetIdx.Count - 1 - i]);

                this.winFpSpread = _winFpSpread;
                this.currentSheet = 0;
                this.currentPageOfSheet = 1;

                this.arrBarcode = _arrBarcode;
                
                // Each barcode text goes to the run log before printing starts.
                if (this.arrBarcode != null)
                {
                    for (int i = 0; i < this.arrBarcode.Length; i++)
                    {
                        HTKKFile.LogRun("arrBarcode", this.arrBarcode[i]);
                    }
                }
                this.currentPage = 1;
                this.lstPagePrint = _lstPagePrint;
                this.isPrint = _isPrint;
                
                try
                {
                    // Creating the barcode COM object fails with a COMException when its control
                    // is not registered; the catch below registers it and tries once more.
                    this.barcode5 = new TBarCode5Class();
                    this.barcode5.BarCode = tag_BarCType.bcCode128;
                    barcode5.LicenseMe("LICENSEE_NAME", tag_licKind.licERP, 10000, "LICENSE_KEY", tag_licProduct.lic1D);

                }
                catch (COMException)
                {
                    // A second failure after registration is not caught here and ends in the outer
                    // catch, which leaves barcode5 unset.
                    HTKKFile.RegisterDll("TBarCode5.ocx");
                    this.barcode5 = new TBarCode5Class();
                    this.barcode5.BarCode = tag_BarCType.bcCode128;
                    barcode5.LicenseMe("LICENSEE_NAME", tag_licKind.licERP, 10000, "LICENSE_KEY", tag_licProduct.lic1D);
                }
                
                this.currentIdxBarcode = 0;
                // Ceiling of barcodes over pages, so every barcode finds a page: 7 barcodes over 3
                // pages give 7 / 3 + 1 = 3 per page, while 6 over 3 give 2. The last pages can
                // then run past the end of arrBarcode, which printDoc_PrintPage draws as empty
                // texts. A _totalPage of zero makes the modulo throw, and the outer catch logs it.
                if (this.arrBarcode == null)
                    this.numBarcodeEachPage = 0;
                else
                    this.numBarcodeEachPage = (this.arrBarcode.Length % _totalPage == 0 ? this.arrBarcode.Length / _totalPage : this.arrBarcode.Length / _totalPage + 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// The handlers are added on every call, so calling this twice on one instance would run
        /// each of them twice per page. Errors from printing or from the dialog are logged, not
        /// rethrown.
        /// </summary>
        public void PrintPreview(frmHTKKPrintOption parent)
        {
            try
            {
                this.printDoc.QueryPageSettings += new QueryPageSettingsEventHandler(printDoc_QueryPageSettings);
                this.printDoc.PrintPage += new PrintPageEventHandler(printDoc_PrintPage);
                // Print drives the handlers straight to the printer; the preview dialog drives the
                // same handlers to render its pages, so either path moves the instance's cursors.
                if (this.isPrint)
                {
                    printDoc.Print();
                }
                else
                {
                    CoolPrintPreview.CoolPrintPreviewDialog printPreview = new CoolPrintPreview.CoolPrintPreviewDialog()
                    {
                        Document = printDoc,
                        WindowState = FormWindowState.Maximized,
                    };
                    printPreview.ShowDialog(parent);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Fires before each page, while currentSheet already points at the sheet the next
        /// printDoc_PrintPage call will draw, so each page takes its own sheet's orientation.
        /// </summary>
        public void printDoc_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            try
            {
                if (this.winFpSpread.Sheets[this.currentSheet].PrintInfo.Orientation == PrintOrientation.Landscape)
                {
                    e.PageSettings.Landscape = true;
                }
                else
                {
                    e.PageSettings.Landscape = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }


        /// <summary>
        /// Draws the page under the cursors, or skips it when lstPagePrint leaves it out, then
        /// moves the cursors on and tells the PrintDocument whether more pages follow. Any
        /// exception is logged and ends the method without setting HasMorePages, so the job stops
        /// after that page.
        /// </summary>
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                Rectangle pageBounds;
                // The orientation set in printDoc_QueryPageSettings decides which static rectangle
                // bounds the sheet drawing.
                if (!e.PageSettings.Landscape)
                    pageBounds = rectPortrait;
                else
                    pageBounds = rectLandscape;
                // Pages the current sheet needs at these bounds; it is worked out again on every
                // call because each sheet and orientation gives a different count.
                int numPages = winFpSpread.GetOwnerPrintPageCount(e.Graphics, pageBounds, currentSheet);
                // A page is drawn when no selection was given or when its overall number is in the
                // list; otherwise the else branch skips it.
                if (this.lstPagePrint == null
                    || this.lstPagePrint.Count == 0
                    || (this.lstPagePrint.Count > 0 && this.lstPagePrint.Contains(this.currentPage)))
                {
                    // Barcodes are laid out to end near axis_X, which moves further right on
                    // landscape pages; axis_Y here is the extra spacing added per barcode, not a
                    // vertical position.
                    int axis_X = 3500;
                    int axis_Y = 150;
                    int barcodeEachDistance = 1000;
                    if (e.PageSettings.Landscape)
                    {
                        axis_X = 5000;
                    }

                    // Collects the texts of the barcodes drawn on this page for the white text
                    // strip below.
                    string strBarCode = string.Empty;
                    // With arrBarcode null, numBarcodeEachPage is 0, so this loop never touches
                    // the array.
                    for (int i = 0; i < this.numBarcodeEachPage; i++)
                    {
                        // When menuID is in either list, every pass takes continue, so no barcode
                        // is drawn and currentIdxBarcode does not move; for menu "33" the same
                        // holds on every sheet after the first.
                        if ("~L1~L2~L3~L4~L5~L6~L7~L8~L9~T2~T3~T4~T5~T6~T7~T8~T9~H2~H4~D1~D2~D3~D4~D5~I1~I2~I3~I4~I7~I9~J1~J5~J6~J7~J8~J9~M8~M9~K2~K3~K4~K7~G5~G6~G7~G8~G9~99~N2~N8~B8~B9~C6~C7~I8~C8~C9~D6~J2~J3~J4~D7~D8~D9~E1~E2~E3~E9~E4~E5~E6~E7~E8~K5~N3~N4~N5~N6~N7~03~96~97~94~79~90~01~72~H5~H6~O1~O2~O3~O4~O5~O6~O7~B2~M6~P1~P5~P6~P7~Q4~Q5~Q6~Q7~P8~P9~Q1~Q2~Q3~Q8~Q9~R4~R9~R6~U2~U1~U3~U4~U5~U6~U7~U8~U9~X1~X2~X3~X4~X7~X8~X9~Y1~Y6~Y3~Y4~Z1~Z3~Y5~Z4~Z8~Z5~W1~Y2~Y8~Y7~".IndexOf("~" + WinSettings.TTPeriodInfo.menuID + "~") > -1)
                            continue;
                        else if ("~S1~S2~S3~S4~S6~W1~W4~W3~Z7~S5~S9~".IndexOf("~" + WinSettings.TTPeriodInfo.menuID + "~") > -1)
                            continue;
                        else if (this.currentSheet > 0 && WinSettings.TTPeriodInfo.menuID == "33")
                            continue;
                        // An index past the end of arrBarcode gives an empty text, so the trailing
                        // pages of an uneven split still get their barcode slots.
                        strBarCode += (this.currentIdxBarcode < this.arrBarcode.Length ? this.arrBarcode[this.currentIdxBarcode] : string.Empty);
                        // With 3 barcodes in portrait (axis_X 3500): i = 0 gives 3500 - 2 * 1000 =
                        // 1500, i = 1 gives 3500 - 1000 + 150 = 2650, and i = 2 gives 3500 + 300 =
                        // 3800. Each barcode is 1000 wide, so they sit left to right with a gap of
                        // 150; both arms of the conditional give the same value when i is 0.
                        int x_Pos = (i == 0 ? axis_X - ((this.numBarcodeEachPage - 1 - i) * barcodeEachDistance) : axis_X - ((this.numBarcodeEachPage - 1 - i) * barcodeEachDistance) + (axis_Y * i));
                        this.barcode5.Text = this.currentIdxBarcode < this.arrBarcode.Length ? this.arrBarcode[this.currentIdxBarcode] : string.Empty;
                        // The barcode is drawn on the page itself: under Mono a page's device
                        // context cannot be drawn on (GetHdc holds its Graphics busy).
                        this.barcode5.BCDraw(e.Graphics, x_Pos, 50, barcodeEachDistance, 420);
                        // Moves on only after drawing, so each barcode is drawn once across the
                        // whole run.
                        this.currentIdxBarcode++;
                    }
                    //Draw invi barcode text
                    e.Graphics.DrawString(strBarCode, new System.Drawing.Font("Times New Roman", 3, FontStyle.Regular), Brushes.White, new RectangleF(1, 1, 28, e.PageBounds.Height - 2));

                    // For every menu except "70", the footer of sheet 0 is rebuilt on each drawn
                    // page, whatever sheet is being printed.
                    if (WinSettings.MenuID != "70")
                    {
                        // Each non-empty result becomes one footer line; a null or empty result
                        // leaves the footer text as it was.
                        string[] arrLich = WinDoWorkEvent.getMucLucNganSach();
                        // Always sheet 0's print settings; they are written back with SetPrintInfo
                        // at the end of this block.
                        PrintInfo pi = this.winFpSpread.Sheets[0].PrintInfo;
                        if (arrLich != null && arrLich.Length > 0)
                        {
                            string strLich = arrLich[0];
                            // FarPoint footer codes: /fz sets font size, /fn font name, /fb, /fi
                            // and /fu switch bold, italic and underline, and /n starts a new line.
                            // The first entry is therefore printed bold, italic and underlined.
                            string str = "/fz\"8\"/fn\"Times New Roman\"/fb1/fi1/fu1";
                            strLich = str + strLich + "/n/fz\"8\"/fn\"Times New Roman\"/fb0/fi0/fu0";
                            if (arrLich != null && arrLich.Length > 0)
                            {
                                // Every later entry is appended followed by a new line in plain
                                // style. For ["A", "B"] the footer reads bold A, a new line, plain
                                // B, and then a trailing new line.
                                for (int i = 1; i < arrLich.Length; i++)
                                {
                                    if (i == arrLich.Length)
                                    {
                                        strLich += arrLich[i];
                                    }
                                    else
                                    {
                                        strLich = strLich + arrLich[i] + "/n/fz\"8\"/fn\"Times New Roman\"/fb0/fi0/fu0";
                                    }
                                }
                            }
                            pi.Footer = strLich;
                        }
                        string khbbs = WinSettings.ToKhaiInfo.KieuKHBS;
                        // Only on the first sheet, only for declaration type "B" with KieuKHBS "1"
                        // or "2", is a message line added to the footer, and only when no sheet is
                        // named KHBS.
                        if (this.currentSheet == 0 && WinSettings.TTPeriodInfo.LoaiToKhai == "B" && (khbbs.Equals("1") || khbbs.Equals("2")))
                        {
                            bool isContainSheetKHBS = false;
                            // The sheet name is compared in upper case, so "khbs" or "Khbs" also
                            // counts.
                            for (int i = this.winFpSpread.Sheets.Count - 1; i >= 0; i--)
                            {
                                if (this.winFpSpread.Sheets[i].SheetName.ToUpper() == "KHBS")
                                {
                                    isContainSheetKHBS = true;
                                    break;
                                }
                            }
                            if (!isContainSheetKHBS)
                            {
                                pi.Footer = pi.Footer + "/n/fz\"8\"/fn\"Times New Roman\"/fb0/fi0/fu0" + HTKKFile.GetMessage("0226");
                            }
                        }
                        // Border off, printer margins with the sheet's own header and footer
                        // margins, and horizontal centring are set again on every drawn page
                        // before the settings are saved to sheet 0.
                        pi.ShowBorder = false;
                        pi.Margin = new PrintMargin(printDoc.PrinterSettings.DefaultPageSettings.Margins.Left, printDoc.PrinterSettings.DefaultPageSettings.Margins.Top, printDoc.PrinterSettings.DefaultPageSettings.Margins.Right, printDoc.PrinterSettings.DefaultPageSettings.Margins.Bottom, pi.Margin.Header, pi.Margin.Footer);
                        pi.Centering = Centering.Horizontal;
                        this.winFpSpread.SetPrintInfo(pi, 0);
                    }
                    // Draws page currentPageOfSheet of the current sheet into the bounds chosen
                    // above, after the barcodes, so the sheet is painted over them where they
                    // overlap.
                    this.winFpSpread.OwnerPrintDraw(e.Graphics, pageBounds, this.currentSheet, this.currentPageOfSheet);
                    // The page label goes below the drawing area, at bounds height plus this
                    // offset and near its right edge. Portrait bounds of 767 x 929 put it at (717,
                    // 1029); landscape bounds of 1109 x 707 put it at (1009, 787).
                    int pageMarginHeader1 = 100;
                    if (e.PageSettings.Landscape)
                    {
                        pageMarginHeader1 = 80;
                        e.Graphics.DrawString("Trang " + this.currentPage + "/" + this.totalPage, new System.Drawing.Font("Times New Roman", 8, FontStyle.Regular), Brushes.Black, new RectangleF(pageBounds.Width - 100, pageBounds.Height + pageMarginHeader1, 100, 10));
                    }
                    else
                    {
                        e.Graphics.DrawString("Trang " + this.currentPage + "/" + this.totalPage, new System.Drawing.Font("Times New Roman", 8, FontStyle.Regular), Brushes.Black, new RectangleF(pageBounds.Width - 50, pageBounds.Height + pageMarginHeader1, 100, 10));
                    }

                    // After a sheet's last page the next sheet starts at its page 1; otherwise the
                    // next page of the same sheet follows.
                    if (this.currentPageOfSheet == numPages)
                    {
                        this.currentSheet++;
                        this.currentPageOfSheet = 1;
                    }
                    else
                        this.currentPageOfSheet++;
                    // Counts every page in the run, skipped or not, so it stays aligned with
                    // lstPagePrint.
                    this.currentPage++;
                    // No more pages also when no later page is in the list, so that the skipped
                    // pages after the last chosen one do not come out as a blank page.
                    if (this.currentSheet >= this.winFpSpread.Sheets.Count - 1 || (this.lstPagePrint != null && this.lstPagePrint.Count > 0 && !this.lstPagePrint.Exists(p => p >= this.currentPage)))
                        e.HasMorePages = false;
                    else
                        e.HasMorePages = true;
                }
                else
                {
                    // Moves the cursors exactly as the drawn branch does, so page numbers and
                    // sheet positions are the same whether or not a page is chosen.
                    if (this.currentPageOfSheet == numPages)
                    {
                        this.currentSheet++;
                        this.currentPageOfSheet = 1;
                    }
                    else
                        this.currentPageOfSheet++;
                    this.currentPage++;
                    // Printing ends once currentSheet reaches the last index of Sheets: with 4
                    // sheets, finishing the last page of sheet 2 moves currentSheet to 3 and ends
                    // the job.
                    if (this.currentSheet >= this.winFpSpread.Sheets.Count - 1)
                        e.HasMorePages = false;
                    else
                        e.HasMorePages = true;
                    // The page is skipped rather than drawn: the cursors above have already
                    // moved on, and the next page is drawn on this output page instead.
                    if (e.HasMorePages)
                        printDoc_PrintPage(sender, e);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hides rows of the report spread before printing, by menu and period, and matches
        /// SheetInfos positions to spread sheets one to one, so the spread must still hold every
        /// sheet in SheetInfos order. Unlike the other methods, it logs an exception and then
        /// throws it on to the caller.
        /// </summary>
        public static void inThongTinDL(FpSpread reportSpread)
        {
            try
            {
                String rowNode = "";
                // Menu IDs are matched with "#" on both sides, so a short ID cannot match inside a
                // longer one.
                string mnIdNotneedThongTinDL = "#B3#B4#B5#A2#A5#A6#A7#C1#C2#C3#C4#C5#";
                string[] str;
                int sheetViewIdx = -1;
                // The rows listed in RowTTDLT are hidden only when the header has no mstDLyThue
                // value.
                if (HTKKFormater.isNullString(WinSettings.HTKKHeaderInfo.mstDLyThue))
                {
                    for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                    {
                        // Moves up with i on every pass, so it always equals i.
                        sheetViewIdx++;
                        // A sheet qualifies when it has data, when it is the first sheet, or when
                        // the menu is in the list above.
                        if (WinSettings.ToKhaiInfo.SheetInfos[i] != null && (WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu || i == 0 || mnIdNotneedThongTinDL.Contains("#" + WinSettings.MenuID + "#")))
                        {
                            rowNode = WinSettings.ToKhaiInfo.SheetInfos[i].RowTTDLT;
                            // RowTTDLT holds a one-based "first_last" row range; "_" and empty
                            // values mean nothing to hide.
                            if (!HTKKFormater.isNullString(rowNode) && !rowNode.Equals("_"))
                            {
                                str = rowNode.Split('_');
                                // The loop turns the range zero-based and inclusive: "5_8" hides
                                // rows 4 to 7. A part that is not a number makes int.Parse throw,
                                // and the exception is passed on.
                                for (int j = int.Parse(str[0]) - 1; j < int.Parse(str[1]); j++)
                                    reportSpread.Sheets[sheetViewIdx].SetRowVisible(j, false);
                            }
                        }
                    }
                }
                // For menu "A4", when the first sheet is visible and the static cell at the given
                // path exists but has an empty value, a fixed block of rows on that sheet is
                // hidden.
                if (WinSettings.MenuID == "A4")
                {
                    if (reportSpread.Sheets[0].Visible)
                    {
                        TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cellA4 = WinSettings.ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/maHoSoKhaiDuAnDauTu"));
                        // "28_39" is a one-based row range turned zero-based below: rows 27 to 38.
                        string[] arrA4 = "28_39".Split('_');
                        if (!ConvertHelpers.IsNullOrEmpty(cellA4))
                        {
                            if (ConvertHelpers.IsNullOrEmpty(cellA4.Value))
                            {
                                reportSpread.Sheets[0].Rows[ConvertHelpers.ConvertToInt(arrA4[0], 0) - 1, ConvertHelpers.ConvertToInt(arrA4[1], 0) - 1].Visible = false;
                            }
                        }
                    }
                }

                // For menus "I4" and "I7", a period outside the window tested below hides the
                // title and data rows of table 2 on the first sheet.
                if (WinSettings.MenuID == "I4" || WinSettings.MenuID == "I7")
                {
                    if (reportSpread.Sheets[0].Visible)
                    {
                        // Year and month that do not convert come back as 0 and so fall outside
                        // the window.
                        int nam = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam, 0);
                        int thang = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0);
                        if (nam < 2023 || nam > 2026 || (nam == 2023 && thang < 12))
                        {
                            var tableNQ = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[2];
                            // DataLocationReportRowStart is one-based; the title sits two rows
                            // above the first data row. A start of 20 gives data row 19 and title
                            // row 17, and with 3 rows in RowsValues rows 19 to 21 are hidden,
                            // while row 18 stays.
                            int tableDataRowStartNQ = tableNQ.Location.DataLocationReportRowStart - 1;

                            reportSpread.Sheets[0].Rows[tableDataRowStartNQ - 2].Visible = false; // title
                            for (int i = 0; i < tableNQ.RowsValues.Count; i++)
                            {
                                reportSpread.Sheets[0].Rows[tableDataRowStartNQ + i].Visible = false;
                            }
                        }
                    }
                }

                // For menu "C7" the same title and data rows of table 2 are hidden, this time
                // tested on the period's start and end dates.
                if (WinSettings.MenuID == "C7")
                {
                    if (reportSpread.Sheets[0].Visible)
                    {
                        DateTime tuNgay = ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.TuNgay, "dd/MM/yyyy");
                        DateTime denNgay = ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.DenNgay, "dd/MM/yyyy");

                        DateTime from = ConvertHelpers.ConvertToDateTime("01/12/2023", "dd/MM/yyyy");
                        DateTime to = ConvertHelpers.ConvertToDateTime("31/12/2026", "dd/MM/yyyy");
                        // Keeps the rows when the period overlaps the fixed window: its start or
                        // its end lies inside the window, or it spans the whole window; they are
                        // hidden only when none of these holds.
                        if (!((tuNgay >= from && tuNgay <= to)
                            || (denNgay >= from && denNgay <= to)
                            || (tuNgay <= from && denNgay >= to)
                            ))
                        {
                            var tableNQ = WinSettings.ToKhaiInfo.SheetInfos[0].Tables[2];
                            int tableDataRowStartNQ = tableNQ.Location.DataLocationReportRowStart - 1;


                            reportSpread.Sheets[0].Rows[tableDataRowStartNQ - 2].Visible = false; // title
                            for (int i = 0; i < tableNQ.RowsValues.Count; i++)
                            {
                                reportSpread.Sheets[0].Rows[tableDataRowStartNQ + i].Visible = false;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds page breaks to the report spread and fills heading cells on chosen sheets by menu
        /// and period. Sheet positions in WinSettings.ToKhaiInfo.SheetInfos are used as spread
        /// sheet indexes, and errors are logged and not rethrown.
        /// </summary>
        public static void SetupPageBreak(FpSpread reportSpread)
        {
            try
            {
                int[] arrRowBreak = reportSpread.GetRowPageBreaks(0, true);
                int rowIdxStaticCellHasPG = -1;
                int sheetIdXStaticCellHasPG = 0;
                XmlDocument doc = new XmlDocument();
                // ConfigPrinter.xml holds, per Menu ID, child nodes describing when a page break
                // should be forced near a given static cell.
                doc.LoadXml(TAX.HTKK.Utilities.Core.HTKKFile.LoadFile("ConfigPrinter.xml"));
                // MenuID goes straight into the XPath; only the first matching Menu element is
                // used.
                XmlNodeList lstNodePrinter = doc.SelectNodes("/Root/Menu[@ID='" + WinSettings.MenuID + "']");
                if (lstNodePrinter.Count > 0 && lstNodePrinter[0].HasChildNodes)
                {
                    foreach (XmlNode node in lstNodePrinter[0].ChildNodes)
                    {
                        // Index picks the sheet, and RowTren, RowDuoi and RowBreak are row offsets
                        // from the cell's row; a missing attribute reads as 0.
                        sheetIdXStaticCellHasPG = node.Attributes["Index"] == null ? 0 : ConvertHelpers.ConvertToInt(node.Attributes["Index"].Value, 0);
                        string pathStaticCell = node.Attributes["PathStaticCell"] == null ? "" : node.Attributes["PathStaticCell"].Value;
                        int rowIdxBreak = node.Attributes["RowTren"] == null ? 0 : ConvertHelpers.ConvertToInt(node.Attributes["RowTren"].Value, 0);
                        int rowIdxBreak2 = node.Attributes["RowDuoi"] == null ? 0 : ConvertHelpers.ConvertToInt(node.Attributes["RowDuoi"].Value, 0);
                        int rowIdxBreak3 = node.Attributes["RowBreak"] == null ? 0 : ConvertHelpers.ConvertToInt(node.Attributes["RowBreak"].Value, 0);
                        // The page breaks of that node's sheet, read once per node so earlier
                        // nodes' new breaks are included.
                        arrRowBreak = reportSpread.GetRowPageBreaks(sheetIdXStaticCellHasPG, true);
                        if (arrRowBreak.Length > 0 && WinSettings.ToKhaiInfo.SheetInfos[sheetIdXStaticCellHasPG] != null)
                        {
                            // The row just after the last page break, which the tests below
                            // compare against the cell's row.
                            int rowIdxBreakFinish = arrRowBreak[arrRowBreak.Length - 1] + 1;
                            TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo staticCellHasPG = WinSettings.ToKhaiInfo.SheetInfos[sheetIdXStaticCellHasPG].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals(pathStaticCell));
                            if (staticCellHasPG != null)
                            {
                                // A break is added only when that row lies within RowTren to
                                // RowDuoi rows of the cell. Cell row 40, RowTren -2, RowDuoi 3 and
                                // RowBreak 1 with a last break at row 39 give 40, inside 38 to 43,
                                // so a break goes at row 40 + 1 - 1 = 40.
                                if (rowIdxBreakFinish >= staticCellHasPG.CellReport.RowIndex + rowIdxBreak && rowIdxBreakFinish <= staticCellHasPG.CellReport.RowIndex + rowIdxBreak2)
                                {
                                    rowIdxStaticCellHasPG = staticCellHasPG.CellReport.RowIndex + rowIdxBreak3;
                                    reportSpread.Sheets[sheetIdXStaticCellHasPG].SetRowPageBreak(rowIdxStaticCellHasPG - 1, true);
                                }
                            }
                        }
                    }
                }

                // Second pass over the sheets; sheetViewIdx always equals i, and sheets without
                // SheetInfo or hidden in the spread are left alone.
                int sheetViewIdx = -1;
                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    sheetViewIdx++;
                    if (WinSettings.ToKhaiInfo.SheetInfos[i] == null)
                        continue;
                    else if (!reportSpread.Sheets[sheetViewIdx].Visible)
                        continue;
                    else
                    {
                        // On a sheet named KHBS, in any case, a break goes 7 rows above the static
                        // cell at the given path; that cell must exist on the sheet.
                        if (reportSpread.Sheets[sheetViewIdx].SheetName.ToLower() == "khbs")
                        {
                            TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cellStaticGBT = WinSettings.ToKhaiInfo.SheetInfos[i].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/lyDoKhac"));
                            int rowIdxGBT = cellStaticGBT.CellReport.RowIndex;
                            reportSpread.Sheets[sheetViewIdx].SetRowPageBreak(rowIdxGBT - 7, true);
                        }

                        // Menu "57" puts a break at row 64 on every visible sheet that has a
                        // SheetInfo.
                        if (WinSettings.MenuID.Equals("57"))
                        {
                            reportSpread.Sheets[sheetViewIdx].SetRowPageBreak(64, true);
                        }

                        // Menu "58" puts a break on sheet 0 only, at row 171 when
                        // DoanhNghiepHoatDongLienTuc is "LT" and 251 otherwise, set again on each
                        // pass with the same value.
                        if (WinSettings.MenuID.Equals("58"))
                        {
                            if (WinSettings.TTPeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                            {
                                reportSpread.Sheets[0].SetRowPageBreak(171, true);
                            }
                            else
                            {
                                reportSpread.Sheets[0].SetRowPageBreak(251, true);
                            }
                        }
                    }
                }

                // Menus "D1" and "Z5" fill a heading cell on sheets 6 and 7 from the period:
                // monthly periods test year and month, quarterly ones year and quarter. When no
                // case matches, the cell is set to an empty string.
                if (WinSettings.MenuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[6] != null)
                    {
                        // ArrayCellId returns the column first and the row second, which is why
                        // the Cells indexer below takes arrCellId[1] before arrCellId[0].
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_1");
                        string text = "";
                        if (WinSettings.TTPeriodInfo.KieuKy == "M")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 6 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 12))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && WinSettings.TTPeriodInfo.Quy != "1")
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (WinSettings.TTPeriodInfo.Quy == "1" || WinSettings.TTPeriodInfo.Quy == "2"))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }

                        reportSpread.Sheets[6].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }

                    // On sheet 7 the text is chosen by year alone, or by year with the month or
                    // quarter split into halves.
                    if (WinSettings.ToKhaiInfo.SheetInfos[7] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_4");
                        string text = "";
                        if (WinSettings.TTPeriodInfo.KieuKy == "M")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2024"))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                            else if ((WinSettings.TTPeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) > 6)) || WinSettings.TTPeriodInfo.Nam.Equals("2026"))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2024"))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) <= 2))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                            else if ((WinSettings.TTPeriodInfo.Nam.Equals("2025") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) > 2)) || WinSettings.TTPeriodInfo.Nam.Equals("2026"))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                            }
                        }

                        reportSpread.Sheets[7].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }
                }

                // Menu "D4" fills the same kind of heading cells on sheets 2 and 3; on sheet 2
                // ThuHo decides which period tests apply.
                if (WinSettings.MenuID.Equals("D4"))
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[2] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_1");
                        string text = "";
                        // Without "TH", monthly, "D" and quarterly periods are each tested on
                        // their own; with "TH", "D" and "M" share one month test and the quarter
                        // test excludes both of the first two quarters.
                        if (WinSettings.TTPeriodInfo.ThuHo != "TH")
                        {
                            if (WinSettings.TTPeriodInfo.KieuKy == "M")
                            {
                                if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 6 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 12))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                                }
                                else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                }
                            }
                            else if (WinSettings.TTPeriodInfo.KieuKy == "D")
                            {
                                if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 12))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                                }
                                else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                }
                            }
                            else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                            {
                                if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && WinSettings.TTPeriodInfo.Quy != "1")
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                                }
                                else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (WinSettings.TTPeriodInfo.Quy == "1" || WinSettings.TTPeriodInfo.Quy == "2"))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                }
                            }
                        }
                        else
                        {
                            if (WinSettings.TTPeriodInfo.KieuKy == "D" || WinSettings.TTPeriodInfo.KieuKy == "M")
                            {
                                if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 12))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                                }
                                else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                }
                            }
                            else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                            {
                                if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (WinSettings.TTPeriodInfo.Quy != "1" && WinSettings.TTPeriodInfo.Quy != "2"))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                                }
                                else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (WinSettings.TTPeriodInfo.Quy == "1" || WinSettings.TTPeriodInfo.Quy == "2"))
                                {
                                    text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                }
                            }
                        }

                        reportSpread.Sheets[2].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }

                    // Sheet 3 does not look at KieuKy: whichever of Thang or Quy is set decides
                    // the half of the year.
                    if (WinSettings.ToKhaiInfo.SheetInfos[3] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_4");
                        string text = "";
                        if (WinSettings.TTPeriodInfo.Nam.Equals("2024"))
                        {
                            text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                        }
                        else if (WinSettings.TTPeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Thang))
                            || (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Quy))))
                        {
                            text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                        }
                        else if ((WinSettings.TTPeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) > 6)
                                                || ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) > 2)) || WinSettings.TTPeriodInfo.Nam.Equals("2026"))
                        {
                            text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                        }

                        reportSpread.Sheets[3].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }
                }

                // Menu "G5" fills the heading cells on sheets 4 and 5; "D" and "M" periods share
                // the month test, and "Q" periods use the quarter test.
                if (WinSettings.MenuID.Equals("G5"))
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[4] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_1");
                        string text = "";
                        if (WinSettings.TTPeriodInfo.KieuKy == "D" || WinSettings.TTPeriodInfo.KieuKy == "M")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 12))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (WinSettings.TTPeriodInfo.Quy == "3" || WinSettings.TTPeriodInfo.Quy == "4"))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (WinSettings.TTPeriodInfo.Quy == "1" || WinSettings.TTPeriodInfo.Quy == "2"))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }

                        reportSpread.Sheets[4].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }

                    // Sheet 5 is chosen like sheet 3 of "D4", with empty checks on both halves of
                    // the second test.
                    if (WinSettings.ToKhaiInfo.SheetInfos[5] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_4");
                        string text = "";
                        if (WinSettings.TTPeriodInfo.Nam.Equals("2024"))
                        {
                            text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                        }
                        else if (WinSettings.TTPeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Thang))
                                                                                || (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Quy))))
                        {
                            text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                        }
                        else if ((WinSettings.TTPeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) > 6
                                                        && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) > 2
                                                        && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Quy))))
                            || WinSettings.TTPeriodInfo.Nam.Equals("2026"))
                        {
                            text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                        }

                        reportSpread.Sheets[5].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }
                }

                // Menu "G7" fills the heading cells on sheets 4 and 5 and adds "D_D", a period
                // given as a start and an end date.
                if (WinSettings.MenuID.Equals("G7"))
                {
                    if (WinSettings.ToKhaiInfo.SheetInfos[4] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_1");
                        string text = "";

                        // For "D_D" the dates are compared with three fixed bounds; a text is
                        // chosen only when the period overlaps the span from start_2023 to
                        // end_2024.
                        if (WinSettings.TTPeriodInfo.KieuKy == "D_D")
                        {
                            DateTime start_2023 = new DateTime(2023, 7, 1);    // Ngày bắt đầu thời gian thứ nhất
                            DateTime end_2024 = new DateTime(2024, 6, 30);     // Ngày kết thúc thời gian thứ hai
                            DateTime start_2024 = new DateTime(2024, 1, 1);    // Ngày bắt đầu thời gian thứ ba

                            DateTime tuNgayTK = DateTime.Now;   //Ngày hiện tại
                            DateTime denNgayTK = DateTime.Now;  // Ngày hiện tại

                            // A date string of 8 characters or fewer is not parsed, and the
                            // current time stands in for it.
                            tuNgayTK = (!string.IsNullOrEmpty(WinSettings.TTPeriodInfo.TuNgay) && WinSettings.TTPeriodInfo.TuNgay.Length > 8) ? ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.TuNgay, "dd/MM/yyyy") : tuNgayTK;
                            denNgayTK = (!string.IsNullOrEmpty(WinSettings.TTPeriodInfo.DenNgay) && WinSettings.TTPeriodInfo.DenNgay.Length > 8) ? ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.DenNgay, "dd/MM/yyyy") : denNgayTK;

                            // Overlap means either end of the period falls inside the span, or the
                            // period covers it; both date strings must also be longer than 8
                            // characters.
                            if (((DateTime.Compare(tuNgayTK, end_2024) <= 0 && DateTime.Compare(start_2023, tuNgayTK) <= 0) || (DateTime.Compare(denNgayTK, end_2024) <= 0 && DateTime.Compare(start_2023, denNgayTK) <= 0) || (DateTime.Compare(tuNgayTK, start_2023) <= 0 && DateTime.Compare(end_2024, denNgayTK) <= 0)) && WinSettings.TTPeriodInfo.TuNgay.Length > 8 && WinSettings.TTPeriodInfo.DenNgay.Length > 8)
                            {
                                // When the end lies between start_2024 and end_2024, a start in
                                // the same span picks the single later text, and an earlier start
                                // picks the combined text.
                                if (DateTime.Compare(denNgayTK, end_2024) <= 0 && DateTime.Compare(start_2024, denNgayTK) <= 0)
                                {
                                    if (DateTime.Compare(tuNgayTK, end_2024) <= 0 && DateTime.Compare(start_2024, tuNgayTK) <= 0)
                                    {
                                        text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                    }
                                    else
                                    {
                                        text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15"
                                            + "  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                                    }
                                }
                                else
                                {
                                    // When the end lies outside that span, a period running from
                                    // before start_2024 to after end_2024 gets the combined text,
                                    // a start on or after start_2024 the later text, and any other
                                    // start the earlier text.
                                    if (DateTime.Compare(tuNgayTK, start_2024) < 0 && DateTime.Compare(end_2024, denNgayTK) < 0)
                                    {
                                        text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15"
                                            + "  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                                    }
                                    else if (DateTime.Compare(tuNgayTK, start_2024) >= 0)
                                    {
                                        text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                                    }
                                    else text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";

                                }
                            }
                        }

                        // A separate if from the "D_D" branch, but KieuKy can match only one of
                        // them, so at most one sets the text.
                        if (WinSettings.TTPeriodInfo.KieuKy == "M")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 12))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2023") && (WinSettings.TTPeriodInfo.Quy == "3" || WinSettings.TTPeriodInfo.Quy == "4"))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2024") && (WinSettings.TTPeriodInfo.Quy == "1" || WinSettings.TTPeriodInfo.Quy == "2"))
                            {
                                text = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }

                        reportSpread.Sheets[4].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }

                    if (WinSettings.ToKhaiInfo.SheetInfos[5] != null)
                    {
                        int[] arrCellId = GeneralFunctions.ArrayCellId("B_4");
                        string text = "";

                        // For "D_D", the text for sheet 5 comes wholly from GetTextByDateRange,
                        // with the same date parsing and current-time fallback as above.
                        if (WinSettings.TTPeriodInfo.KieuKy == "D_D")
                        {
                            DateTime tuNgayTK = DateTime.Now;   //Ngày hiện tại
                            DateTime denNgayTK = DateTime.Now;  // Ngày hiện tại

                            tuNgayTK = (!string.IsNullOrEmpty(WinSettings.TTPeriodInfo.TuNgay) && WinSettings.TTPeriodInfo.TuNgay.Length > 8) ? ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.TuNgay, "dd/MM/yyyy") : tuNgayTK;
                            denNgayTK = (!string.IsNullOrEmpty(WinSettings.TTPeriodInfo.DenNgay) && WinSettings.TTPeriodInfo.DenNgay.Length > 8) ? ConvertHelpers.ConvertToDateTime(WinSettings.TTPeriodInfo.DenNgay, "dd/MM/yyyy") : denNgayTK;
                            text = GeneralFunctions.GetTextByDateRange(tuNgayTK, denNgayTK);
                        }

                        // Monthly and quarterly periods share one test on sheet 5, using whichever
                        // of Thang or Quy is set.
                        if ((WinSettings.TTPeriodInfo.KieuKy == "M") || (WinSettings.TTPeriodInfo.KieuKy == "Q"))
                        {
                            if (WinSettings.TTPeriodInfo.Nam.Equals("2024"))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15";
                            }
                            else if (WinSettings.TTPeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) <= 6 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) <= 2 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Quy))))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15";
                            }
                            else if ((WinSettings.TTPeriodInfo.Nam.Equals("2025") && ((ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0) > 6 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Thang)) || (ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Quy, 0) > 2 && !string.IsNullOrEmpty(WinSettings.TTPeriodInfo.Quy)))) || WinSettings.TTPeriodInfo.Nam.Equals("2026"))
                            {
                                text = "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15";
                            }
                        }

                        reportSpread.Sheets[5].Cells[arrCellId[1], arrCellId[0]].Text = text;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so any changes made before the failure stay
                // in the spread.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the footer, border, margins and centring of each report sheet whose SheetInfo
        /// name is in WinSettings.DicSheet, using the same footer format as printDoc_PrintPage but
        /// for every such sheet instead of sheet 0 only.
        /// </summary>
        public static void setMlNs(FpSpread winFpSpreadReport, PrintDocument printDoc)
        {
            try
            {
                String[] rs3 = WinDoWorkEvent.getMucLucNganSach();
                // Without a result nothing is changed at all, not even border, margins or
                // centring.
                if (rs3 == null) return;
                for (int i = 0; i < winFpSpreadReport.Sheets.Count; i++)
                {
                    // Sheet i of the spread is paired with SheetInfos[i], so sheets past the end
                    // of SheetInfos are left alone.
                    if (i < WinSettings.ToKhaiInfo.SheetInfos.Count)
                    {
                        if (WinSettings.ToKhaiInfo.SheetInfos[i] != null)
                        {
                            if (WinSettings.DicSheet.ContainsKey(WinSettings.ToKhaiInfo.SheetInfos[i].SheetName))
                            {
                                PrintInfo pi = winFpSpreadReport.Sheets[i].PrintInfo;
                                if (rs3 != null && rs3.Length > 0)
                                {
                                    string strLich = rs3[0];
                                    string str = "/fz\"8\"/fn\"Times New Roman\"/fb1/fi1/fu1";
                                    strLich = str + strLich + "/n/fz\"8\"/fn\"Times New Roman\"/fb0/fi0/fu0";
                                    if (rs3 != null && rs3.Length > 0)
                                    {
                                        for (int k = 1; k < rs3.Length; k++)
                                        {
                                            if (k == rs3.Length)
                                            {
                                                strLich += rs3[k];
                                            }
                                            else
                                            {
                                                strLich = strLich + rs3[k] + "/n/fz\"8\"/fn\"Times New Roman\"/fb0/fi0/fu0";
                                            }
                                        }
                                    }
                                    pi.Footer = strLich;
                                }
                                string khbbs = WinSettings.ToKhaiInfo.KieuKHBS;
                                // The message line is added only on the first sheet, for
                                // declaration type "B" with KieuKHBS "1" or "2", and only when no
                                // sheet is named KHBS.
                                if (i == 0 && WinSettings.TTPeriodInfo.LoaiToKhai == "B" && (khbbs.Equals("1") || khbbs.Equals("2")))
                                {
                                    bool isContainSheetKHBS = false;
                                    for (int j = winFpSpreadReport.Sheets.Count - 1; j >= 0; j--)
                                    {
                                        if (winFpSpreadReport.Sheets[j].SheetName.ToUpper() == "KHBS")
                                        {
                                            isContainSheetKHBS = true;
                                            break;
                                        }
                                    }
                                    if (!isContainSheetKHBS)
                                    {
                                        pi.Footer = pi.Footer + "/n/fz\"8\"/fn\"Times New Roman\"/fb0/fi0/fu0" + HTKKFile.GetMessage("0226");
                                    }
                                }

                                pi.ShowBorder = false;
                                // Printer default margins on all four sides, keeping the sheet's
                                // own header and footer margins.
                                pi.Margin = new PrintMargin(printDoc.PrinterSettings.DefaultPageSettings.Margins.Left, printDoc.PrinterSettings.DefaultPageSettings.Margins.Top, printDoc.PrinterSettings.DefaultPageSettings.Margins.Right, printDoc.PrinterSettings.DefaultPageSettings.Margins.Bottom, pi.Margin.Header, pi.Margin.Footer);
                                pi.Centering = Centering.Horizontal;

                                // Written back to sheet i so the spread prints with the changed
                                // settings.
                                winFpSpreadReport.SetPrintInfo(pi, i);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
