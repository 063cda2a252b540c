using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Xunit;

namespace HTKK.Tests
{
    // The report of invoices received (menu V1, class InvoiceUsageSheet) filled in as a user fills
    // it: opened through the menu and the period dialog, typed in the spread's editor, checked and
    // exported with the toolbar. It changes the working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class InvoiceReportTests : DeclarationTest
    {
        [Fact]
        public void TwoRangesGiveTheirQuantitiesTheCheckFindsAReversedAndAnOverlappingRangeAndTheReportExportsToItsSchema()
        {
            FpSpread spread = Open();
            SheetView sheet = spread.Sheets[0];
            // AutoBindData_0 dated the report today.
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), sheet.Cells[3, 5].Text);
            Type(spread, 4, 5, "Nguyễn Văn An");
            Invoice(spread, 9, "0100109106", "01GTKT", "01GTKT3/001", "aa/24p", "1", "50");
            Edit(spread, 9, 2);
            Key(spread, Keys.F5);
            Invoice(spread, 10, "0301234562", "02GTTT", "02GTTT3/001", "BB/24P", "150", "101");

            // The type's name and template come from the catalogue, the numbers are padded, the
            // series upper-cased and the quantities computed.
            Assert.Equal(new[] { "Hóa đơn giá trị gia tăng", "AA/24P", "0000001", "0000050", "50" },
                new[] { 8, 10, 11, 12, 16 }.Select(c => sheet.Cells[9, c].Text));
            Assert.Equal("-48", sheet.Cells[10, 16].Text);

            Click("btnKiemTra");
            Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, messages);
            Assert.Equal(Color.Pink, sheet.Cells[10, 11].BackColor);
            Assert.Equal("Từ số không được lớn hơn đến số.", sheet.Cells[10, 11].Note);

            messages.Clear();
            Type(spread, 10, 11, "101");
            Type(spread, 10, 12, "150");
            Assert.Equal("50", sheet.Cells[10, 16].Text);
            // A third range of the same seller, type, template and series overlaps the second.
            Edit(spread, 10, 2);
            Key(spread, Keys.F5);
            Invoice(spread, 11, "0301234562", "02GTTT", "02GTTT3/001", "BB/24P", "120", "245");
            Click("btnKiemTra");
            Assert.Equal(Color.Pink, sheet.Cells[11, 11].BackColor);
            Assert.Equal("Dải số hóa đơn trùng với dòng khác cùng loại, mẫu số và ký hiệu.", sheet.Cells[11, 12].Note);

            messages.Clear();
            Type(spread, 11, 11, "151");
            Click("btnKiemTra");
            Assert.Equal(new[] { "Kiểm tra xong: tờ khai không có lỗi." }, messages);

            messages.Clear();
            XmlDocument xml = Validated(Export(false, "BC_NHAN_HD.xml"), "BC_NHAN_HD_100.xsd");
            Assert.Equal(new[] { "Kết xuất XML thành công." }, messages);
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            Assert.Equal(new[] { "0100109106|01GTKT3/001|0000001|0000050|50", "0301234562|02GTTT3/001|0000101|0000150|50",
                "0301234562|02GTTT3/001|0000151|0000245|95" },
                xml.SelectNodes("//t:HoaDon/t:ChiTietHoaDon", ns).Cast<XmlNode>()
                    .Select(r => string.Join("|", new[] { "mstDVBH", "mauSo", "tuSo", "denSo", "soLuong" }.Select(n => r[n].InnerText))));
        }

        /// <summary>
        /// An invoice range in a table row (0-based): the seller, the dates in May 2024, the type
        /// picked from its drop-down, the template, series and numbers typed.
        /// </summary>
        private static void Invoice(FpSpread spread, int row, string mst, string type, string template, string series, string from, string to)
        {
            Type(spread, row, 2, mst);
            Type(spread, row, 4, "Công ty bán hàng");
            Type(spread, row, 5, "10/05/2024");
            Type(spread, row, 6, "15/05/2024");
            ComboBox list = (ComboBox)Edit(spread, row, 7);
            list.SelectedIndex = list.Items.IndexOf(type);
            Key(spread, Keys.Enter);
            Type(spread, row, 9, template);
            Type(spread, row, 10, series);
            Type(spread, row, 11, from);
            Type(spread, row, 12, to);
        }

        /// <summary>
        /// An install with a taxpayer, the program set up as Main does, and the report of May 2024
        /// opened through the menu and the period dialog. Returns the declaration's spread.
        /// </summary>
        private FpSpread Open()
        {
            root = TestInstall.Make("htkk_invoice_report", "0101234567", "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/>");
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnuV1").PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            Box<MaskedTextBox>(period, "mskMonth").Text = "05";
            Box<MaskedTextBox>(period, "mskYear").Text = "2024";
            Box<Button>(period, "btnDongY").PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }
    }
}
