using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Xunit;

namespace HTKK.Tests
{
    // The shipped 01/CNKD that an organisation files for household and individual businesses
    // (menu HKD, class BusinessTaxDeclarationSheet01), filled in as a user does: opened through the
    // menu and the period dialog with its rental appendix 01-2 and reduction appendix 01-3, typed
    // in the spread's editor, checked, exported. It changes the working folder, so it shares its
    // collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class Hkd01FormTests : DeclarationTest
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RentalRowGivesTheClasssLocksAndReductionRowAndTheCheckAndTheExportFollow(bool oneOffDay)
        {
            root = TestInstall.Make("htkk_hkd01", "0101234567", "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/>");
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnuHKD").PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            // The period is a month or a one-off day in it, the kinds the class reads; no quarter.
            Assert.False(Box<CheckBox>(period, "chkTKQuy").Visible);
            Box<CheckBox>(period, "chkTKLanPS").Checked = oneOffDay;
            Box<MaskedTextBox>(period, "mskDay").Text = "15";
            Box<MaskedTextBox>(period, "mskMonth").Text = "05";
            Box<MaskedTextBox>(period, "mskYear").Text = "2024";
            Box<MaskedTextBox>(period, "mskYear").Focus();
            Box<Button>(period, "btnDongY").Focus();
            Box<FpSpread>(period, "axfpsPhuLuc").Sheets[0].Cells[1, 0].Value = true;
            Box<FpSpread>(period, "axfpsPhuLuc").Sheets[0].Cells[2, 0].Value = true;
            Box<Button>(period, "btnDongY").PerformClick();
            Assert.Equal(oneOffDay ? "D" : "M", WinSettings.TTPeriodInfo.KieuKy);
            FpSpread spread = (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
            SheetView decl = spread.Sheets[0], rental = spread.Sheets[2], reduction = spread.Sheets[3];

            // AutoBindData_0 ticks the rental case [E12] for the appendix chosen; AutoBindData_2 puts
            // the threshold of a period before 05/2026 in V11.
            Assert.Equal(new object[] { false, true }, new[] { decl.Cells[9, 4].Value, decl.Cells[11, 4].Value });
            Assert.Equal(500000000.0, Convert.ToDouble(rental.Cells[10, 21].Value));

            // A rental row (0-based row 35): name C, tax code G, yearly revenue L over the threshold.
            spread.ActiveSheetIndex = 2;
            Type(spread, 35, 2, "Trần Thị Bình");
            Type(spread, 35, 6, "12345");
            Type(spread, 35, 11, "800.000.000");
            Assert.True(rental.Cells[35, 13].Locked);   // CellChange_2: N locked over the threshold
            Assert.Equal("40.000.000", rental.Cells[35, 15].Text);
            Assert.False(rental.Cells[35, 18].Locked);  // the reduction box S is open while P > 0
            // Ticking S: ButtonClick_2 copies the row into the reduction appendix.
            rental.SetActiveCell(35, 18);
            Key(spread, Keys.Space);
            Assert.Equal(new[] { "Trần Thị Bình", "12345", "40.000.000", "12.000.000" },
                new[] { 3, 4, 8, 10 }.Select(c => reduction.Cells[11, c].Text));
            Assert.Equal("40.000.000", decl.Cells[20, 16].Text);

            Click("btnKiemTra");
            Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, messages);
            Assert.Equal("Mã số thuế không hợp lệ.", rental.Cells[35, 6].Note);

            messages.Clear();
            Type(spread, 35, 6, "001085012345");
            Assert.Equal("001085012345", reduction.Cells[11, 4].Text);
            Click("btnKiemTra");
            Assert.Equal(new[] { "Kiểm tra xong: tờ khai không có lỗi." }, messages);

            messages.Clear();
            string file = Export(false, "01_CNKD.xml");
            Assert.Equal(new[] { "Kết xuất XML thành công." }, messages);
            XmlDocument xml = Validated(file, "01_CNKD_TCKT_200.xsd");
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("t", Ns);
            Assert.Equal(new[] { "1", "40000000", "001085012345", "12000000" },
                new[] { "t:CTieuTKhaiChinh/t:choThueTS", "t:CTieuTKhaiChinh/t:ct21", "t:PLuc/t:PLuc_CANHAN_TTS/t:CTietBKeCNTTS/t:BKeCNTTS/t:mst",
                        "t:PLuc/t:PL_GIAMTHUE_CNKD/t:tongThueDuocGiam" }
                .Select(p => xml.SelectSingleNode("/t:HSoThueDTu/t:HSoKhaiThue/" + p, ns).InnerText));
            main.Dispose();
        }

        [Fact]
        public void RevenueBeyondTheIntRangeLocksTheTaxCell()
        {
            root = TestInstall.Make("htkk_hkd01_big", "0101234567", "");
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnuHKD").PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            Box<MaskedTextBox>(period, "mskMonth").Text = "05";
            Box<MaskedTextBox>(period, "mskYear").Text = "2024";
            Box<MaskedTextBox>(period, "mskYear").Focus();
            Box<Button>(period, "btnDongY").Focus();
            Box<FpSpread>(period, "axfpsPhuLuc").Sheets[0].Cells[1, 0].Value = true;
            Box<Button>(period, "btnDongY").PerformClick();
            FpSpread spread = (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
            spread.ActiveSheetIndex = 2;
            // CellChange_2: five billion, over the 500,000,000 threshold, locks N.
            Type(spread, 35, 11, "5.000.000.000");
            Assert.True(spread.Sheets[2].Cells[35, 13].Locked);
            main.Dispose();
        }
    }
}
