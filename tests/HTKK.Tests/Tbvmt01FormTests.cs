using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    // 01/TBVMT (menu F6, class Tbvmt01Nckt201) filled in as a user does: goods picked from the
    // catalogue drop-down, quantities typed, rows added with F5, then checked and exported. It
    // changes the working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class Tbvmt01FormTests : DeclarationTest
    {
        private frmHTKKSystems main;

        public override void Dispose()
        {
            if (main != null) main.Dispose();
            base.Dispose();
        }

        [Fact]
        public void GoodsPickedFromTheCatalogueGiveTheirTaxAndTotalTheCheckWantsTheGoodsOfARowAndTheExportValidates()
        {
            root = TestInstall.Make("htkk_tbvmt", "0101234567");
            main = new frmHTKKSystems();
            main.Show();
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnuF6").PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            ((MaskedTextBox)period.Controls.Find("mskMonth", true)[0]).Text = "03";
            ((MaskedTextBox)period.Controls.Find("mskYear", true)[0]).Text = "2021";
            ((Button)period.Controls.Find("btnDongY", true)[0]).PerformClick();
            FpSpread spread = (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
            SheetView sheet = spread.Sheets[0];
            HTKKCMCCellInfo total = WinSettings.ToKhaiInfo.SheetInfos[0].StaticCells.Single(c => c.Path.EndsWith("tongThueBVMT"));
            Func<string> totalText = () => sheet.Cells[total.CellTemplate.RowIndex - 1, total.CellTemplate.ColIndex - 1].Text;

            // The table starts at row 10 (0-based 9): C goods, J unit, L quantity, Q rate, U tax, AE sub-item.
            Pick(spread, 9, "Xăng, trừ etanol");
            Type(spread, 9, 11, "1.000");
            Assert.Equal(new[] { "lít", "2.000", "2.000.000", "2041" }, new[] { 9, 16, 20, 30 }.Select(c => sheet.Cells[9, c].Text));
            Assert.True(sheet.Cells[9, 16].Locked);
            // A second line: its rate stays open to the user, as the class has it for its listed codes.
            Press(spread, 9, Keys.F5);
            Pick(spread, 10, "Nhiên liệu bay");
            Type(spread, 10, 11, "300");
            Assert.False(sheet.Cells[10, 16].Locked);
            Assert.Equal("300.000", sheet.Cells[10, 20].Text);
            Assert.Equal("2.300.000", totalText());

            // A third line with a quantity and no goods: the check marks its goods cell.
            Press(spread, 10, Keys.F5);
            Type(spread, 11, 11, "5");
            // A fourth line after it with goods and no quantity: its warning leaves the error in force.
            Press(spread, 11, Keys.F5);
            Pick(spread, 12, "Than nâu");
            Click("btnKiemTra");
            Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, messages);
            Assert.Equal(Color.Pink, sheet.Cells[11, 2].BackColor);
            Assert.Equal("Chưa nhập thông tin bắt buộc.", sheet.Cells[11, 2].Note);
            messages.Clear();
            Pick(spread, 11, "Dầu diesel");
            Type(spread, 12, 11, "2");
            Click("btnKiemTra");
            Assert.Equal(new[] { "Kiểm tra xong: tờ khai không có lỗi." }, messages);
            Assert.Equal("2.335.000", totalText());

            messages.Clear();
            string file = Export(false, "01_TBVMT.xml");
            Assert.Equal(new[] { "Kết xuất XML thành công." }, messages);
            XmlDocument xml = Validated(file, "01_TBVMT_201.xsd");
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            Assert.Equal(new[] { "010101|2000000", "010102|300000", "010103|5000", "010201|30000" },
                xml.SelectNodes("//t:HangHoa/t:ChiTiet", ns).Cast<XmlNode>().Select(r => r["maHHoa"].InnerText + "|" + r["thueBVMT"].InnerText));
            Assert.Equal("2335000", xml.SelectSingleNode("//t:CTieuTKhaiChinh/t:tongThueBVMT", ns).InnerText);
        }

        // Goods chosen in the drop-down of a table row's column C.
        private static void Pick(FpSpread spread, int row, string goods)
        {
            ComboBox list = (ComboBox)Edit(spread, row, 2);
            list.SelectedIndex = list.Items.IndexOf(goods);
            Key(spread, Keys.Enter);
        }
    }
}
