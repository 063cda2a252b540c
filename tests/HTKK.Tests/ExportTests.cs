/*
 * Each test opens a shipped declaration in a fresh install, fills it, exports it through the
 * toolbar and checks the file it writes. Open sets root and returns the declaration's spread, so
 * it must run before Export and Validated, which both build paths from root. The base class's
 * timer records message box texts in messages and puts saveAs into the save dialog. XML output is
 * read back through Validated and XPath, and Excel output through NPOI. WinSettings.myWinToKhai is
 * the declaration window that Open leaves behind and that Click and Export act on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using IWorkbookFactory = NPOI.SS.UserModel.WorkbookFactory;
using ISheet = NPOI.SS.UserModel.ISheet;
using Xunit;

namespace HTKK.Tests
{
    // Export of an open declaration (toolbar "Kết xuất"): a shipped form opened as the menu and
    // the period dialog open it, filled, then exported through the export panel and its save
    // dialog. They change the working folder, so they share its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class ExportTests : DeclarationTest
    {
        [Fact]
        public void FilledDeclarationExportsToXmlThatValidatesWithTheEnteredValuesAtTheirPaths()
        {
            // 02/TNDN of 2020 with its appendix 02-1 (the 30 % reduction).
            FpSpread spread = Open("73", period =>
            {
                // Focus goes into the year box and then on to OK, so the year box is left as a
                // user's Tab would leave it, before the appendix row is ticked.
                Box<MaskedTextBox>(period, "mskYear").Text = "2020";
                Box<MaskedTextBox>(period, "mskYear").Focus();
                Box<Button>(period, "btnDongY").Focus();
                Box<FpSpread>(period, "axfpsPhuLuc").Sheets[0].Cells[0, 0].Value = true;
            });
            // Values are set straight on the cells without the editor, at 0-based positions;
            // column 48 is AW.
            spread.Sheets[0].Cells[60, 48].Value = 500000000;   // [25] revenue
            spread.Sheets[0].Cells[62, 48].Value = 100000000;   // [27] cost of goods
            spread.Sheets[1].Cells[9, 48].Value = 150000000000; // appendix [01] last year's revenue

            string file = Export(false, "02_TNDN.xml");

            Assert.Equal(new[] { "Kết xuất XML thành công." }, messages);
            XmlDocument xml = Validated(file, "02_TNDN_250.xsd");
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            // For example "TTinChung/TTinTKhaiThue/NNT/mst" becomes
            // "t:TTinChung/t:TTinTKhaiThue/t:NNT/t:mst" under /t:HSoThueDTu/t:HSoKhaiThue, so
            // every step is in the namespace Ns.
            Func<string, string> at = path => xml.SelectSingleNode("/t:HSoThueDTu/t:HSoKhaiThue/" + path.Replace("/", "/t:").Insert(0, "t:"), ns).InnerText;
            Assert.Equal(new[] { "0101234567", "2020" }, new[] { at("TTinChung/TTinTKhaiThue/NNT/mst"), at("TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai") });
            // 400,000,000 = 500,000,000 − 100,000,000. In the appendix, 80,000,000 is 20 % of it,
            // 24,000,000 is 30 % of that, and 56,000,000 is what remains, which [35] also holds.
            Assert.Equal(new[] { "500000000", "100000000", "100000000", "400000000", "56000000" },
                new[] { at("CTieuTKhaiChinh/ct25"), at("CTieuTKhaiChinh/ct26"), at("CTieuTKhaiChinh/ct27"), at("CTieuTKhaiChinh/ct33"), at("CTieuTKhaiChinh/ct35") });
            Assert.Equal(new[] { "150000000000", "80000000", "24000000", "56000000" },
                new[] { "ct01", "ct02", "ct03", "ct04" }.Select(ct => at("PLuc/PL_02_1_TNDN/" + ct)));
            // Only the first appendix row was ticked, so appendix 02-2 must not appear.
            Assert.Null(xml.SelectSingleNode("//t:PL_02_2_TNDN", ns));
            // The provider field must be exactly 64 uppercase hexadecimal characters.
            Assert.Matches("^[0-9A-F]{64}$", at("TTinChung/TTinDVu/ttinNhaCCapDVu"));
        }

        [Fact]
        public void TableRowsAreExportedAsRepeatedNodesInTheirOrder()
        {
            FpSpread spread = Open("F1", MonthOf2024);
            SheetView sheet = spread.Sheets[0];
            Voucher(sheet, 11, "AA/2024/0001", 1500000, "754");
            // A second table row is inserted at 0-based row 12, under the first voucher, so that
            // the second voucher has a row of its own.
            WinSpreadProcess.InsertTableRow(sheet, 12, -1, 12, -1, -1, WinSettings.ToKhaiInfo.SheetInfos[0], 0);
            Voucher(sheet, 12, "AA/2024/0002", 700000, "757");

            XmlDocument xml = Validated(Export(false, "BK.xml"), "BK_CTKT_TNCN_100.xsd");

            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            // Each table row becomes one ChungTuKT node, and they are compared in sheet order.
            XmlNodeList rows = xml.SelectNodes("//t:DSChungTu/t:ChungTuKT", ns);
            Assert.Equal(new[] { "AA/2024/0001|1500000|754", "AA/2024/0002|700000|757" },
                rows.Cast<XmlNode>().Select(r => r["soChungTu"].InnerText + "|" + r["soThueKT"].InnerText + "|" + r["maChuong"].InnerText));
        }

        [Fact]
        public void DeclarationFailingItsCheckOrItsSchemaIsNotExported()
        {
            FpSpread spread = Open("F1", MonthOf2024);
            SheetView sheet = spread.Sheets[0];
            // An amount without its voucher number: the form's check refuses it, no panel opens.
            Voucher(sheet, 11, "", 1500000, "754");
            // Click is used here, not Export, because Export needs exactly one export panel and
            // the failed check opens none.
            Click("btnKetXuat");
            Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, messages);
            Assert.Empty(All(WinSettings.myWinToKhai).OfType<frmWinSelectExport>());

            // A chapter code of two digits passes the check but not the schema.
            messages.Clear();
            // The same row is refilled, now with its number, and only the chapter is wrong.
            Voucher(sheet, 11, "AA/2024/0001", 1500000, "55");
            string file = Export(false, "BK.xml");
            Assert.Equal(new[] { "Dữ liệu kết xuất không đúng cấu trúc XML của tờ khai." }, messages);
            // A schema failure writes no file, and the taxpayer's log_valid.txt names the element
            // that failed.
            Assert.False(File.Exists(file));
            Assert.Contains("maChuong", File.ReadAllText(Path.Combine(root, "DataFiles", "0101234567", "log_valid.txt")));
        }

        /// <summary>
        /// Both extensions run, and WorkbookFactory.Create reads either format from the stream.
        /// </summary>
        [Theory]
        [InlineData("04_GTGT.xlsx")]
        [InlineData("04_GTGT.xls")]
        public void ExcelFileReadBackHoldsTheEnteredValues(string name)
        {
            FpSpread spread = Open("71", MonthOf2024);
            spread.Sheets[0].Cells[40, 16].Value = 1000000; // [21]
            spread.Sheets[0].Cells[43, 16].Value = 2000000; // [24]

            string file = Export(true, name);

            Assert.Equal(new[] { "Kết xuất Excel thành công." }, messages);
            using (FileStream stream = File.OpenRead(file))
            {
                ISheet sheet = IWorkbookFactory.Create(stream).GetSheet("04-GTGT");
                // The row and column are 0-based, the same indexes as the spread cells that were
                // set.
                Func<int, int, double> at = (r, c) => sheet.GetRow(r).GetCell(c).NumericCellValue;
                // The row-46 total in column 16 is 3,000,000 = 1,000,000 + 2,000,000, and column
                // 25 of rows 43 and 46 both hold 100,000.
                Assert.Equal(new[] { 1000000d, 2000000d, 100000d, 3000000d, 100000d }, new[] { at(40, 16), at(43, 16), at(43, 25), at(46, 16), at(46, 25) });
            }
            // The declaration on screen is back to its editing state.
            Assert.Equal("04-GTGT", spread.Sheets[0].SheetName);
            // Exporting must leave the sheet's name and protection as they were for editing.
            Assert.True(spread.Sheets[0].Protect);
        }

        [Fact]
        public void ExcelFileThatCannotBeWrittenGivesNoSuccessAndTheSheetsComeBack()
        {
            FpSpread spread = Open("71", MonthOf2024);
            string file = Path.Combine(root, "04_GTGT.xlsx");
            // Mono's save dialog asks before it replaces the file: yes.
            Timer yes = new Timer { Interval = 50, Enabled = true };
            yes.Tick += delegate { foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f.Text == "Save").ToList()) f.DialogResult = DialogResult.OK; };
            // The file is held open with FileShare.None, so the export cannot write it, and it is
            // released only after Export returns.
            using (yes)
            using (new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                Export(true, "04_GTGT.xlsx");
            // No message at all, not even the success message, is shown when the write fails.
            Assert.Empty(messages);
            Assert.Equal("04-GTGT", spread.Sheets[0].SheetName);
            Assert.True(spread.Sheets[0].Protect);
        }

        private static void MonthOf2024(frmHTKKPeriod period)
        {
            Box<MaskedTextBox>(period, "mskMonth").Text = "05";
            Box<MaskedTextBox>(period, "mskYear").Text = "2024";
        }

        // A voucher in the table row (0-based) of the withholding list: number, amount withheld
        // and paid, chapter, sub-item 1001, area 101.
        private static void Voucher(SheetView sheet, int row, string number, int amount, string chapter)
        {
            sheet.Cells[row, 3].Text = number;
            sheet.Cells[row, 8].Value = amount;
            sheet.Cells[row, 11].Text = chapter;
            sheet.Cells[row, 15].Text = "1001";
            sheet.Cells[row, 19].Text = "101";
            sheet.Cells[row, 20].Value = amount;
        }

        /// <summary>
        /// An install in a temp folder with the shipped data and a taxpayer, the program set up as
        /// Main does, and the form opened through the menu and the period dialog. Returns the
        /// declaration's spread.
        /// </summary>
        private FpSpread Open(string menuId, Action<frmHTKKPeriod> period)
        {
            // A folder named by a new Guid gives each test an empty install, and "0101234567" is
            // the tax code that the XML test reads back as mst.
            root = TestInstall.Make("htkk_export_" + Guid.NewGuid().ToString("N"), "0101234567",
                "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/>" +
                "<Cell PropertyInfo=\"tenCQTCapCuc\" Value=\"Cục Thuế TP Hà Nội\"/><Cell PropertyInfo=\"maCQTCapCuc\" Value=\"101\"/>" +
                "<Cell PropertyInfo=\"tenCQTNoiNop\" Value=\"Chi cục Thuế Ba Đình\"/><Cell PropertyInfo=\"maCQTNoiNop\" Value=\"10101\"/>" +
                "<Cell PropertyInfo=\"nguoiKy\" Value=\"Nguyễn Văn An\"/>");
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            // The menu item is named "mnu" plus menuId, for example "mnu73", and Single fails if
            // no such item exists.
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu" + menuId).PerformClick();
            frmHTKKPeriod dialog = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            // The caller fills the period dialog before OK is pressed, because OK builds the
            // declaration from it.
            period(dialog);
            Box<Button>(dialog, "btnDongY").PerformClick();
            // After OK, the declaration window is reached through WinSettings.myWinToKhai, not
            // through main.
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }
    }
}
