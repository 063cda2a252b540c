using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using Xunit;

namespace HTKK.Tests
{
    /// <summary>
    /// The taxpayer form (menu 100_1) filled in by a new user: the province and the ward picked from
    /// their drop-downs give the tax offices with their codes, which Ghi saves in HEADER.xml and the
    /// declarations then take. It changes the working folder, so it shares its collection.
    /// </summary>
    [Collection("WorkingFolder")]
    [CloseForms]
    public class TaxpayerTests : IDisposable
    {
        private readonly string cwd = Environment.CurrentDirectory;
        private readonly Timer answer = new Timer { Interval = 50 };
        private frmHTKKSystems main;

        public TaxpayerTests()
        {
            answer.Tick += delegate
            {
                foreach (frmMessage box in Application.OpenForms.OfType<frmMessage>().Where(f => f.Visible).ToList()) box.Close();
            };
            answer.Start();
        }

        public void Dispose()
        {
            answer.Dispose();
            if (main != null) main.Dispose();
            Environment.CurrentDirectory = cwd;
        }

        [Fact]
        public void WardChosenGivesItsTaxOfficesWhoseCodesAreSavedAndDeclared()
        {
            string root = TestInstall.Make("htkk_taxpayer");
            main = new frmHTKKSystems();
            main.Show();
            FpSpread spread = Open("100_1");
            SheetView sheet = spread.Sheets[0];
            // The province [05] lists its wards in [04]; the ward brings its department [13] and its
            // managing office [14], each with its code in column T. Another province picked empties
            // the ward's name and its code.
            Choose(spread, 9, 2, "Bắc Giang");
            Choose(spread, 7, 2, "Xã Thanh Bình");
            Assert.Equal("221003", sheet.Cells[7, 19].Text);
            Choose(spread, 9, 2, "Bắc Ninh");
            Assert.Equal(new[] { "", "" }, new[] { sheet.Cells[7, 2].Text, sheet.Cells[7, 19].Text });
            Assert.Equal(new[] { "Phường Trung Hòa", "Phường Long Hưng", "Xã Đồng Tâm" }, Choose(spread, 7, 2, "Xã Đồng Tâm"));
            Assert.Equal(new[] { "223", "223003" }, new[] { sheet.Cells[9, 19].Text, sheet.Cells[7, 19].Text });
            Assert.Equal(new[] { "Cục Thuế Bắc Ninh", "22300", "Chi cục Thuế khu vực Bắc Ninh 2", "22392" },
                new[] { sheet.Cells[33, 2].Text, sheet.Cells[33, 19].Text, sheet.Cells[35, 2].Text, sheet.Cells[35, 19].Text });

            Type(spread, 1, 19, "0100109106");
            Type(spread, 3, 2, "Công ty B");
            Type(spread, 5, 2, "Số 1 Lý Thái Tổ");
            Type(spread, 15, 2, "Nguyễn Văn B");
            Click("btnGhi");
            Click("btnDong");
            XDocument header = XDocument.Load(Path.Combine(root, "DataFiles", "0100109106", "HEADER.xml"));
            Assert.Equal(new[] { "22300", "22392" }, new[] { "maCQTCapCuc", "maCQTNoiNop" }
                .Select(p => (string)header.Descendants("Cell").Single(c => (string)c.Attribute("PropertyInfo") == p).Attribute("Value")));

            // Reopened, [04] lists the saved province's wards with the saved ward shown; another ward
            // picked brings its offices again.
            spread = Open("100_1");
            sheet = spread.Sheets[0];
            Assert.Equal("Xã Đồng Tâm", sheet.Cells[7, 2].Text);
            Assert.Equal(new[] { "Phường Trung Hòa", "Phường Long Hưng", "Xã Đồng Tâm" }, Choose(spread, 7, 2, "Phường Long Hưng"));
            Assert.Equal(new[] { "223002", "Chi cục Thuế khu vực Bắc Ninh 1", "22391" }, new[] { sheet.Cells[7, 19].Text, sheet.Cells[35, 2].Text, sheet.Cells[35, 19].Text });
            Click("btnDong");

            // A declaration made after is filed with that office.
            Open("71");
            Assert.Equal("22392", WinSettings.TTinChung.maCQTNoiNop);
        }

        // A form picked in the menu and its period dialog accepted; returns the declaration's spread.
        private FpSpread Open(string menuId)
        {
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu" + menuId).PerformClick();
            ((Button)main.Controls.Find("btnDongY", true)[0]).PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }

        // An item chosen in a drop-down cell as a user chooses it (F2, the item, Enter); returns the
        // items the list offered.
        private static string[] Choose(FpSpread spread, int row, int col, string item)
        {
            spread.ActiveSheet.SetActiveCell(row, col);
            Key(spread, Keys.F2);
            ComboBox list = spread.Controls.OfType<ComboBox>().Single();
            string[] items = list.Items.Cast<string>().ToArray();
            list.SelectedIndex = list.Items.IndexOf(item);
            Key(spread, Keys.Enter);
            return items;
        }

        // A value typed in a cell as a user types it (F2, the text, Enter).
        private static void Type(FpSpread spread, int row, int col, string text)
        {
            spread.ActiveSheet.SetActiveCell(row, col);
            Key(spread, Keys.F2);
            spread.Controls.OfType<TextBox>().Single().Text = text;
            Key(spread, Keys.Enter);
        }

        private static void Key(FpSpread spread, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(spread, new object[] { new KeyEventArgs(key) });
        }

        // A button of the declaration window's toolbar.
        private static void Click(string name)
        {
            ((Button)WinSettings.myWinToKhai.Controls.Find(name, true)[0]).PerformClick();
            Application.DoEvents();
        }
    }
}
