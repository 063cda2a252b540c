using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Xunit;

namespace HTKK.Tests
{
    // 03/TNDN (menu 03, class CorporateTax03Form) as a user fills it in: opened through the menu
    // and the period dialog with its appendix 03-1A, figures typed in the spread's editor, checked,
    // exported. It changes the working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class Cit03FormTests : DeclarationTest
    {
        private const int ColE = 4, ColO = 14;
        [Fact]
        public void IncomeStatementIsCarriedIntoTheDeclarationWhoseRulesCheckItAndItsExportValidates()
        {
            FpSpread spread = Open();
            SheetView main = spread.Sheets[0], appendix = spread.Sheets[1];
            Assert.Equal(new[] { "03-TNDN", "PL 03-1A-TNDN" }, spread.Sheets.Cast<SheetView>().Where(s => s.Visible).Select(s => s.SheetName));

            // 03-1A: revenue [01], export revenue [02] above it (a mistake), cost of goods [10],
            // administration [12], other income [16]; its profit [19] is the declaration's [A1].
            spread.ActiveSheetIndex = 1;
            Type(spread, 22, ColE, "10.000.000.000");
            Type(spread, 23, ColE, "12.000.000.000");
            Type(spread, 31, ColE, "6.000.000.000");
            Type(spread, 33, ColE, "1.000.000.000");
            Type(spread, 37, ColE, "500.000.000");
            Assert.Equal("3.500.000.000", appendix.Cells[40, ColE].Text);
            Assert.Equal(3500000000.0, main.Cells[30, ColO].Value);

            // The science fund [C5] above 10 % of [C4] (a mistake), the income at 22 % [C7].
            spread.ActiveSheetIndex = 0;
            Type(spread, 53, ColO, "1.000.000.000");
            Type(spread, 55, ColO, "2.500.000.000");
            Assert.Equal("550.000.000", main.Cells[59, ColO].Text);

            Click("btnKiemTra");
            Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, messages);
            Assert.Equal(Color.Pink, appendix.Cells[23, ColE].BackColor);
            Assert.StartsWith("Doanh thu hàng hóa, dịch vụ xuất khẩu [02]", appendix.Cells[23, ColE].Note);
            Assert.Equal(Color.Pink, main.Cells[53, ColO].BackColor);

            Type(spread, 53, ColO, "300.000.000");
            Type(spread, 55, ColO, "3.200.000.000");
            spread.ActiveSheetIndex = 1;
            Type(spread, 23, ColE, "2.000.000.000");
            messages.Clear();
            Click("btnKiemTra");
            Assert.Equal(new[] { "Kiểm tra xong: tờ khai không có lỗi." }, messages);

            messages.Clear();
            string file = Export(false, "03_TNDN.xml");
            Assert.Equal(new[] { "Kết xuất XML thành công." }, messages);

            XmlDocument xml = Validated(file, "03_TNDN_250.xsd");
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            Func<string, string> at = path => xml.SelectSingleNode("//t:" + path.Replace("/", "/t:"), ns).InnerText;
            Assert.Equal(new[] { "3500000000", "300000000", "704000000", "704000000", "3500000000" },
                new[] { at("CTieuTKhaiChinh/ctA1"), at("CTieuTKhaiChinh/ctC5"), at("CTieuTKhaiChinh/ctC10"), at("CTieuTKhaiChinh/ctD"), at("PL_03_1A_TNDN/ct19") });
        }

        /// <summary>
        /// An install with one taxpayer, the program set up as Main does, and 03/TNDN opened as the
        /// menu and the period dialog open it, its first appendix (03-1A) ticked.
        /// </summary>
        private FpSpread Open()
        {
            root = TestInstall.Make("htkk_cit03", "0101234567", "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/>");
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu03").PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            Box<FpSpread>(period, "axfpsPhuLuc").Sheets[0].Cells[0, 0].Value = true;
            Box<Button>(period, "btnDongY").PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }
    }
}
