using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Excel;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    // The print job of an open declaration: the barcode texts, the print options and the report
    // with its pages. They change the working folder, so they share its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class PrintTests
    {
        /// <summary>
        /// An install root in a temp folder with the shipped forms (menu, templates, print
        /// layouts, ConfigPrinter.xml), the working folder set to its Project folder.
        /// </summary>
        private static string MakeInstall(string name, string configPrinter)
        {
            string root = TestInstall.Make(name, "0101234567");
            if (configPrinter != null)
                File.WriteAllText(Path.Combine(root, "Project", "ConfigPrinter.xml"), configPrinter);
            // The TCVN tables of the barcode are read beside the running exe, as in out/Project.
            string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
            foreach (string table in new[] { "TCVNVowels.txt", "UnicodeVowels.xml" })
                if (!File.Exists(Path.Combine(exeDir, table)))
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, table), Path.Combine(exeDir, table));
            return root;
        }

        /// <summary>Opens form 73 (02/TNDN, quarter 1/2024) with the sheets given, as the menu and the period dialog leave it.</summary>
        private static FpSpread OpenForm73(params string[] sheets)
        {
            WinSettings.xmlDocMenu = new XmlDataDocument();
            WinSettings.xmlDocMenu.Load("Menu.xml");
            XmlNode menu = WinSettings.xmlDocMenu.SelectSingleNode("/Root/Menu[@ID='73']");
            WinSettings.MenuID = "73";
            WinSettings.xmlMenuNode = menu;
            WinSettings.KieuKy = menu.Attributes["KieuKy"].Value;
            WinSettings.HTKKHeaderInfo = new HTKKHeaderInfo { mst = "0101234567", tenNNT = "Công ty A" };
            WinSettings.TTPeriodInfo = new HTKKPeriodInfo { menuID = "73", KieuKy = "Q", Quy = "1", Nam = "2024", kyKKhai = "1/2024", LoaiToKhai = "C", SoLan = "0" };
            WinSettings.DicSheet = new Dictionary<string, int>();
            foreach (string sheet in sheets) WinSettings.DicSheet.Add(sheet, 1);
            WinSettings.ToKhaiInfo = WinFnProcess.GetToKhaiInfo(menu, WinSettings.TTPeriodInfo);
            WinSettings.InstanceClass = WinDoWorkEvent.GetInstance(menu.Attributes["ClassName"].Value);
            WinSettings.myWinToKhai = new frmWinToKhai();
            FpSpread spread = new FpSpread();
            using (FileStream stream = File.OpenRead(WinSettings.ToKhaiInfo.InterfaceTemplateExcel))
                spread.OpenExcel(stream, ExcelOpenFlags.NoFlagsSet);
            WinSpreadProcess.fpSpDisplayTemplate(spread, WinSettings.ToKhaiInfo.SheetInfos);
            return spread;
        }

        private static frmHTKKPrintOption PrintOption()
        {
            return FindAll(WinSettings.myWinToKhai).OfType<frmHTKKPrintOption>().Single();
        }

        private static IEnumerable<Control> FindAll(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control c in FindAll(child)) yield return c;
            }
        }

        [Fact]
        public void AFilledDeclarationPrintsItsPagesWithTheEnteredValuesInTheBarcode()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                MakeInstall("htkk_print_job", null);
                FpSpread spread = OpenForm73("02-TNDN", "PL 02-1-TNDN");
                SheetView sheet = spread.Sheets[0];
                int[] ct28 = GeneralFunctions.ArrayCellId("AW_64");
                int[] ct29 = GeneralFunctions.ArrayCellId("AW_65");
                sheet.Cells[ct28[1], ct28[0]].Value = 125000000;
                sheet.Cells[ct29[1], ct29[0]].Value = 4730000;
                WinDoWorkEvent.UpdateObjectValue(spread, new Dictionary<int, int>());

                WinDoWorkEvent.WinDoWorkPrint(spread, WinSettings.TTPeriodInfo);

                frmHTKKPrintOption option = PrintOption();
                string[] barcodes = option.GetBarcodes();
                string text = string.Concat(barcodes);
                Assert.Contains("125000000", text);
                Assert.Contains("4730000", text);
                Assert.StartsWith("aa", barcodes[0]);
                Assert.Contains("0101234567", barcodes[0]);
                // The declaration and its chosen appendix are printed; the appendix not chosen is not.
                Assert.Equal(new[] { "02-TNDN", "PL 02-1-TNDN" }, option.lstPrint.Select(p => p.SheetName).ToArray());
                // Each prints on one A4 page (the print layouts are fitted to the page's width).
                Assert.Equal(new[] { 1, 1 }, option.lstPrint.Select(p => p.pageCount).ToArray());
                Assert.Equal(option.lstPrint.Sum(p => p.pageCount), option.totalPage);

                // A table's encoded footer cell is read from the footer's own row.
                HTKKCMCTableInfo table = new HTKKCMCTableInfo();
                table.Footer.StaticCells.Add(new HTKKCMCCellInfo { Path = "tongCong", Controltype = "16", CellTemplate = new HTKKCMCCellBasicInfo { RowIndex = 12, ColIndex = 4 } });
                SheetView tableSheet = new SheetView();
                tableSheet.Cells[11, 3].Value = 9000;
                XmlDocument footer = new XmlDocument();
                footer.LoadXml("<Section><Footer><Cell Path=\"tongCong\" Encode=\"1\"/></Footer></Section>");
                Assert.Equal("9000", WinDoWorkEvent.GetBarcodeFromTable(tableSheet, footer.DocumentElement, table, table, null));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void ConfigPrinterBreaksThePageBeforeTheCellItNames()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                // ct35 (row 73 of the report) and the rows below it go to a new page, 10 rows
                // above it, when the last automatic break falls within 40 rows above it.
                MakeInstall("htkk_print_breaks", "<Root><Menu ID=\"73\"><Item Index=\"0\" PathStaticCell=\"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct35\" RowTren=\"-40\" RowDuoi=\"0\" RowBreak=\"-10\"/></Menu></Root>");
                OpenForm73("02-TNDN");
                FpSpread report = new FpSpread();
                using (FileStream stream = File.OpenRead(WinSettings.ToKhaiInfo.ReportTemplates))
                    report.OpenExcel(stream, ExcelOpenFlags.NoFlagsSet);
                WinSpreadProcess.fpSpDisplayReport(report, WinSettings.ToKhaiInfo.SheetInfos);
                // Printed at full size (the layout fits one page when fitted to its width).
                report.Sheets[0].PrintInfo = new PrintInfo();
                int[] before = report.GetRowPageBreaks(0, true);

                SpreadPrint2.SetupPageBreak(report);

                int[] after = report.GetRowPageBreaks(0, true);
                Assert.DoesNotContain(62, before);
                Assert.Contains(62, after);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void ASheetTheFormRefusesIsNotPrinted()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                MakeInstall("htkk_print_refused", null);
                FpSpread spread = OpenForm73("02-TNDN", "PL 02-1-TNDN", "PL 02-2-TNDN");
                WinSettings.InstanceClass = new RefusesAppendix1();
                WinDoWorkEvent.UpdateObjectValue(spread, new Dictionary<int, int>());

                WinDoWorkEvent.WinDoWorkPrint(spread, WinSettings.TTPeriodInfo);

                Assert.Equal(new[] { "02-TNDN", "PL 02-2-TNDN" }, PrintOption().lstPrint.Select(p => p.SheetName).ToArray());
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void FooterOfAFormWhosePeriodChoseNoSubItemIsLeftOut()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                // 03/TNDN's period (KieuKy 22) chooses no sub-item; its footer branch compares one.
                MakeInstall("htkk_print_footer", null);
                WinSettings.TTPeriodInfo = new HTKKPeriodInfo { menuID = "03" };
                Assert.Null(WinDoWorkEvent.getMucLucNganSach());
                WinSettings.TTPeriodInfo.TieuMucHachToanVal = "1052";
                Assert.Equal(2, WinDoWorkEvent.getMucLucNganSach().Length);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }

    /// <summary>A form's handlers that keep its appendix 1 out of the printing and let appendix 2 in, written as the forms write them (true: hidden).</summary>
    public class RefusesAppendix1
    {
        public bool SetActivePrintSheet_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            return true;
        }

        public bool SetActivePrintSheet_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            return false;
        }
    }
}
