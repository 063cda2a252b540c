using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Excel;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// The print options of the open declaration, shown in the declaration window's panelChild by
    /// WinDoWorkEvent.WinDoWorkPrint: the printer, all pages or some, and preview or print. The
    /// report is the form's print layout (ToKhaiInfo.ReportTemplates) filled with the declaration
    /// (WinSpreadProcess.fpSpDisplayReport); it prints the first sheet and the appendices chosen in
    /// the period dialog, as the barcode does, less those the form's SetActivePrintSheet_i refuses.
    /// SpreadPrint2 draws it page by page with the barcodes.
    /// </summary>
    public partial class frmHTKKPrintOption : Form
    {
        /// <summary>[0] the barcode header (WinDoWorkEvent.GetPrefix), [1] the barcode text of the printed sheets.</summary>
        private string[] arrBarcode;
        private FpSpread winFpSpread;
        /// <summary>The barcode text of each printed sheet with data, by its place among them.</summary>
        private Dictionary<string, string> dicSheetBarCode;
        /// <summary>The printed sheets with their pages, numbered through the whole report.</summary>
        public List<HTKKPrint> lstPrint = new List<HTKKPrint>();
        public int totalPage;

        public frmHTKKPrintOption(string[] _arrBarcode, FpSpread _winFpSpread, Dictionary<string, string> _dicSheetBarCode)
        {
            InitializeComponent();
            arrBarcode = _arrBarcode;
            winFpSpread = _winFpSpread;
            dicSheetBarCode = _dicSheetBarCode;
            try
            {
                string defaultPrinter = new PrinterSettings().PrinterName;
                foreach (string printer in PrinterSettings.InstalledPrinters)
                    cboPrinter.Items.Add(printer);
                if (cboPrinter.Items.Count > 0)
                    cboPrinter.SelectedIndex = Math.Max(0, cboPrinter.Items.IndexOf(defaultPrinter));
                BuildReport();
                CountPages();
                ShowPages();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Opens the print layout in the report spread and fills it with the declaration. A sheet
        /// that is not printed is hidden (SpreadPrint2 leaves hidden sheets out): one without sheet
        /// info, an appendix not chosen (menu 37: one without data; menu 33 prints the first sheet
        /// only), or one the form's SetActivePrintSheet_i refuses. Then the agent rows and the
        /// page breaks.
        /// </summary>
        public void BuildReport()
        {
            WinSettings.isActionPrint = true;
            try
            {
                using (FileStream stream = new FileStream(WinSettings.ToKhaiInfo.ReportTemplates, FileMode.Open, FileAccess.Read))
                    fpSpreadReport.OpenExcel(stream, ExcelOpenFlags.NoFlagsSet);
                WinSpreadProcess.fpSpDisplayReport(fpSpreadReport, WinSettings.ToKhaiInfo.SheetInfos);
                List<HTKKCMCSheetInfo> sheetInfos = WinSettings.ToKhaiInfo.SheetInfos;
                // The last sheet of the layout is "Header" (the messages), which is never printed.
                for (int i = 0; i < fpSpreadReport.Sheets.Count - 1; i++)
                {
                    HTKKCMCSheetInfo sInfo = i < sheetInfos.Count ? sheetInfos[i] : null;
                    bool isPrint = sInfo != null
                        && (i == 0
                            || (WinSettings.TTPeriodInfo.menuID != "33"
                                && ((WinSettings.TTPeriodInfo.menuID != "37" && WinSettings.DicSheet.ContainsKey(sInfo.SheetName))
                                    || (WinSettings.TTPeriodInfo.menuID == "37" && sInfo.CoDuLieu))));
                    if (!isPrint || !WinDoWorkEvent.SetActivePrintSheet(fpSpreadReport, i))
                        fpSpreadReport.Sheets[i].Visible = false;
                }
                SpreadPrint2.inThongTinDL(fpSpreadReport);
                SpreadPrint2.SetupPageBreak(fpSpreadReport);
            }
            finally
            {
                WinSettings.isActionPrint = false;
            }
        }

        /// <summary>
        /// The pages of each printed sheet on the chosen printer's paper (A4 when there is no
        /// printer), in the drawing area SpreadPrint2 prints into.
        /// </summary>
        public void CountPages()
        {
            Rectangle bounds = new Rectangle(0, 0, 827, 1169);
            if (cboPrinter.SelectedItem != null)
            {
                PrinterSettings settings = new PrinterSettings();
                settings.PrinterName = cboPrinter.SelectedItem.ToString();
                bounds = new Rectangle(0, 0, settings.DefaultPageSettings.PaperSize.Width, settings.DefaultPageSettings.PaperSize.Height);
            }
            SpreadPrint2.LandscapeHeight = SpreadPrint2.PortraitWidth = bounds.Width;
            SpreadPrint2.LandscapeWidth = SpreadPrint2.PortraitHeight = bounds.Height;

            lstPrint = new List<HTKKPrint>();
            totalPage = 0;
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                for (int i = 0; i < fpSpreadReport.Sheets.Count - 1; i++)
                {
                    SheetView sheet = fpSpreadReport.Sheets[i];
                    if (!sheet.Visible)
                        continue;
                    Rectangle rect = sheet.PrintInfo.Orientation == PrintOrientation.Landscape ? SpreadPrint2.rectLandscape : SpreadPrint2.rectPortrait;
                    HTKKPrint print = new HTKKPrint();
                    print.SheetName = sheet.SheetName;
                    print.pageCount = fpSpreadReport.GetOwnerPrintPageCount(g, rect, i);
                    print.pageStart = totalPage + 1;
                    print.pageEnd = totalPage + print.pageCount;
                    totalPage += print.pageCount;
                    lstPrint.Add(print);
                }
            }
        }

        private void ShowPages()
        {
            lvSheet.Items.Clear();
            foreach (HTKKPrint print in lstPrint)
                lvSheet.Items.Add(new ListViewItem(new[] { print.SheetName, print.pageCount.ToString(), print.pageStart.ToString(), print.pageEnd.ToString() }));
            lblTongSoTrang.Text = "Tổng số trang: " + totalPage;
        }

        /// <summary>
        /// The barcodes of the printing: the barcode text cut into pieces of at most 200
        /// characters (WinDoWorkEvent.getListBarcode), each after the header, its number and the
        /// number of pieces (3 digits each), as WinFnProcess.GetHeaderStringBarcode lays them out.
        /// </summary>
        public string[] GetBarcodes()
        {
            List<string> lstPart = WinDoWorkEvent.getListBarcode(arrBarcode[1], string.Empty);
            string[] barcodes = new string[lstPart.Count];
            for (int i = 0; i < lstPart.Count; i++)
                barcodes[i] = arrBarcode[0] + (i + 1).ToString().PadLeft(3, '0') + lstPart.Count.ToString().PadLeft(3, '0') + lstPart[i];
            return barcodes;
        }

        /// <summary>
        /// The pages typed in txtTrang ("1,3-5"); null for all pages. A page outside the report or
        /// a text that is no page list gives an empty list.
        /// </summary>
        public List<int> GetPagePrint()
        {
            if (radTatCa.Checked)
                return null;
            List<int> lstPage = new List<int>();
            foreach (string part in txtTrang.Text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] range = part.Split('-');
                int from, to;
                if (range.Length > 2 || !int.TryParse(range[0].Trim(), out from) || !int.TryParse(range[range.Length - 1].Trim(), out to)
                    || from < 1 || to > totalPage || from > to)
                    return new List<int>();
                for (int page = from; page <= to; page++)
                    if (!lstPage.Contains(page))
                        lstPage.Add(page);
            }
            return lstPage;
        }

        /// <summary>Previews (isPrint false) or prints the report on the chosen printer.</summary>
        private void PrintReport(bool isPrint)
        {
            try
            {
                if (cboPrinter.SelectedItem == null)
                {
                    MessageBox.Show("Không tìm thấy máy in. Hãy cài đặt máy in.", "Thông báo");
                    return;
                }
                List<int> lstPagePrint = GetPagePrint();
                if (lstPagePrint != null && lstPagePrint.Count == 0)
                {
                    MessageBox.Show("Trang in không hợp lệ. Hãy nhập trang từ 1 đến " + totalPage + ", ví dụ: 1,3-5.", "Thông báo");
                    txtTrang.Focus();
                    return;
                }
                // SpreadPrint2 takes the hidden sheets out of the spread it is given, so each run
                // starts from a newly built report.
                BuildReport();
                CountPages();
                PrintDocument printDoc = new PrintDocument();
                printDoc.DocumentName = WinSettings.ToKhaiInfo.TenToKhai;
                printDoc.PrinterSettings.PrinterName = cboPrinter.SelectedItem.ToString();
                SpreadPrint2.setMlNs(fpSpreadReport, printDoc);
                SpreadPrint2 spreadPrint = new SpreadPrint2(fpSpreadReport, printDoc, cboPrinter.SelectedItem.ToString(), GetBarcodes(), totalPage, lstPagePrint, isPrint);
                spreadPrint.PrintPreview(this);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void btnXemTruoc_Click(object sender, EventArgs e)
        {
            PrintReport(false);
        }

        private void btnIn_Click(object sender, EventArgs e)
        {
            PrintReport(true);
        }

        private void btnDong_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void cboPrinter_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                CountPages();
                ShowPages();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void radTrang_CheckedChanged(object sender, EventArgs e)
        {
            txtTrang.Enabled = radTrang.Checked;
        }

        private void frmHTKKPrintOption_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                FormProcess.ChildFormClosed(WinSettings.myWinToKhai, WinSettings.myWinToKhai.panelChild);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
