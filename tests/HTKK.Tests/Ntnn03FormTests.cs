using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Xunit;

namespace HTKK.Tests
{
    // 03/NTNN (menu F4, class Ntnn03Nckt202), as a user fills it: opened through the menu and the
    // period dialog, two contracts typed in its table, checked, exported and imported back into a
    // fresh form. Message boxes and the file dialogs are answered as they show. It changes the
    // working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class Ntnn03FormTests : DeclarationTest
    {
        // 0-based columns of the table: name, tax code, contract, value, payment date, revenue, rate,
        // exempted tax, the total in words (row 26) and the tax due.
        private const int Name = 2, Mst = 29, Number = 37, Value = 46, Paid = 56, Revenue = 62, Rate = 72, Exempt = 75, Words = 83, Tax = 84;
        [Fact]
        public void TwoContractsGiveTheirTaxAndTotalThePaymentDateIsCheckedAndTheExportValidates()
        {
            FpSpread spread = Open();
            SheetView sheet = spread.Sheets[0];
            Fill(spread, 26, "ABC Engineering Ltd", "0100109106", "HD01/2024", "1.000.000.000", "15/05/2024", "800.000.000", "5", "0");
            Edit(spread, 26, Name);
            Key(spread, Keys.F5);
            Fill(spread, 27, "XYZ Consulting GmbH", "", "HD02/2024", "500.000.000", "05/06/2024", "300.000.000", "10", "5.000.000");

            // The tax of each contract, the total above the table and the class's total in words.
            Assert.Equal(new[] { "40.000.000", "25.000.000", "65.000.000" }, new[] { sheet.Cells[26, Tax].Text, sheet.Cells[27, Tax].Text, sheet.Cells[25, Tax].Text });
            Assert.Equal("Sáu mươi lăm triệu đồng", sheet.Cells[25, Words].Text);

            // A payment after the period (May 2024) is the class's finding; within it, none. A tax
            // typed off its computed value later in the row leaves the error an error.
            Type(spread, 27, Tax, "24.000.000");
            Click("btnKiemTra");
            Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, messages);
            Assert.Equal("Ngày thanh toán phải nằm trong kỳ tính thuế.", sheet.Cells[27, Paid].Note);
            messages.Clear();
            Type(spread, 27, Tax, "25.000.000");
            Type(spread, 27, Paid, "20/05/2024");
            Click("btnKiemTra");
            Assert.Equal(new[] { "Kiểm tra xong: tờ khai không có lỗi." }, messages);

            messages.Clear();
            string file = Export(false, "03_NTNN.xml");
            Assert.Equal(new[] { "Kết xuất XML thành công." }, messages);
            XmlDocument xml = Validated(file, "03_NTNN_202.xsd");
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            Assert.Equal(new[] { "HD01/2024|2024-05-15|40000000", "HD02/2024|2024-05-20|25000000" },
                xml.SelectNodes("//t:DSHopDong/t:HopDong", ns).Cast<XmlNode>().Select(r => r["soHopDong"].InnerText + "|" + r["ngayThanhToan"].InnerText + "|" + r["thuePhaiNop"].InnerText));
            Assert.Equal("65000000", xml.SelectSingleNode("//t:CTieuTKhaiChinh/t:tongThuePhaiNop", ns).InnerText);
            Assert.Equal("Sáu mươi lăm triệu đồng", xml.SelectSingleNode("//t:CTieuTKhaiChinh/t:tongThuePhaiNopBangChu", ns).InnerText);

            // The file imported ("Nhập XML") into a fresh form of the same period brings back the
            // contracts, the total and its words.
            WinSettings.myWinToKhai.Close();
            spread = Open();
            Assert.Equal("", spread.Sheets[0].Cells[26, Number].Text);
            Click("btnNhapXML");
            sheet = spread.Sheets[0];
            Assert.Equal(new[] { "HD01/2024", "HD02/2024", "65.000.000", "Sáu mươi lăm triệu đồng" },
                new[] { sheet.Cells[26, Number].Text, sheet.Cells[27, Number].Text, sheet.Cells[25, Tax].Text, sheet.Cells[25, Words].Text });
        }

        /// <summary>
        /// An install in a temp folder with the shipped data and a taxpayer, the program set up as
        /// Main does (on the first call), and 03/NTNN of May 2024 opened through the menu and the
        /// period dialog.
        /// </summary>
        private FpSpread Open()
        {
            if (root == null)
            {
                root = TestInstall.Make("htkk_ntnn03", "0101234567", "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/><Cell PropertyInfo=\"nguoiKy\" Value=\"Nguyễn Văn An\"/>");
                new frmHTKKSystems().Show();
            }
            frmHTKKSystems main = WinSettings.myHTKKSystems;
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnuF4").PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            Box<MaskedTextBox>(period, "mskMonth").Text = "05";
            Box<MaskedTextBox>(period, "mskYear").Text = "2024";
            Box<Button>(period, "btnDongY").PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }

        // A contract typed in a row (0-based) of the table.
        private static void Fill(FpSpread spread, int row, string name, string mst, string number, string value, string paid, string revenue, string rate, string exempt)
        {
            Type(spread, row, Name, name);
            Type(spread, row, Mst, mst);
            Type(spread, row, Number, number);
            Type(spread, row, Value, value);
            Type(spread, row, Paid, paid);
            Type(spread, row, Revenue, revenue);
            Type(spread, row, Rate, rate);
            Type(spread, row, Exempt, exempt);
        }
    }
}
