using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    // Filling in a shipped declaration as a user does: the form opened through the menu and the
    // period dialog, values typed in the spread's editor, keys pressed on the spread. It changes the
    // working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class FillInTests : DeclarationTest
    {
        private frmHTKKSystems main;

        public override void Dispose()
        {
            if (main != null) main.Dispose();
            base.Dispose();
        }

        [Fact]
        public void TypedRevenueReachesTheFormsCellChangeWhichUnlocksTheRateAndTheTaxFollows()
        {
            // 02/TNDN without appendix: AutoBindData_0 locked the rate [34] (AW72) while [33] (AW69) is 0.
            FpSpread spread = Open("73", null, "2021");
            SheetView sheet = spread.Sheets[0];
            Assert.True(sheet.Cells[71, 48].Locked);

            Type(spread, 60, 48, "1.000.000.000");
            Type(spread, 62, 48, "400.000.000");

            Assert.Equal(600000000.0, sheet.Cells[68, 48].Value);
            Assert.False(sheet.Cells[71, 48].Locked);
            Assert.Equal("120.000.000", sheet.Cells[72, 48].Text);
        }

        [Fact]
        public void DropDownOffersItsCatalogueAndTheChoiceWritesItsCode()
        {
            FpSpread spread = Open("F2", null, null);
            SheetView sheet = spread.Sheets[0];
            var catalogue = XDocument.Load(Path.Combine("..", "InterfaceIni", "Catalogue_nganhnghe.xml")).Root.Elements("Cell")
                .Select(c => ((string)c.Attribute("Value")).Split(new[] { "###" }, StringSplitOptions.None))
                .Where(v => v[2] == "1").ToList();

            ComboBox list = (ComboBox)Edit(spread, 19, 8);
            Assert.Equal(catalogue.Select(v => v[1]), list.Items.Cast<string>());
            string[] chosen = catalogue.Last();
            list.SelectedIndex = list.Items.IndexOf(chosen[1]);
            Key(spread, Keys.Enter);
            Assert.Equal(chosen[1], sheet.Cells[19, 8].Text);
            Assert.Equal(chosen[0], sheet.Cells[19, 33].Text);

            // A ticked box goes to the form's ButtonClick_0 with its 0-based cell.
            Key(spread, Keys.Escape);
            sheet.SetActiveCell(25, 8);
            Key(spread, Keys.Space);
            Assert.EndsWith(": Giá trị gia tăng", sheet.Cells[31, 2].Text);
            // A button click on another cell (the drop-down's button) leaves the notice as it is.
            WinDoWorkEvent.ButtonClick(spread, 19, 8);
            Assert.EndsWith(": Giá trị gia tăng", sheet.Cells[31, 2].Text);
        }

        [Fact]
        public void RowAddedWithF5AndRemovedWithF6AndTheTotalFollows()
        {
            // 04/GTGT with its appendix, whose table of goods starts at row 20 (0-based 19).
            FpSpread spread = Open("71", "11", "2021", 0);
            spread.ActiveSheetIndex = 1;
            SheetView sheet = spread.Sheets[1];
            HTKKCMCSheetInfo sInfo = WinSettings.ToKhaiInfo.SheetInfos[1];
            HTKKCMCCellInfo total = sInfo.StaticCells.Single(c => c.Path.EndsWith("tongGiaTriHHDV"));
            Func<string> totalText = () => sheet.Cells[total.CellTemplate.RowIndex - 1, total.CellTemplate.ColIndex - 1].Text;
            Type(spread, 19, 3, "2.000.000");

            Press(spread, 19, Keys.F5);
            Assert.Equal(2, sInfo.Tables[0].RowsValues.Count);
            Assert.Equal(new[] { "1.1", "1.2" }, new[] { sheet.Cells[19, 1].Text, sheet.Cells[20, 1].Text });
            Type(spread, 20, 3, "3.000.000");
            Assert.Equal("5.000.000", totalText());

            Press(spread, 19, Keys.F6);
            Assert.Single(sInfo.Tables[0].RowsValues);
            Assert.Equal("1.1", sheet.Cells[19, 1].Text);
            Assert.Equal("3.000.000", sheet.Cells[19, 3].Text);
            Assert.Equal("3.000.000", totalText());
        }

        /// <summary>
        /// An install of the shipped data with one taxpayer, the program set up as Main does, and
        /// the form opened as the menu and the period dialog open it (the month, the year and the
        /// appendix row ticked when given). Returns the spread of the declaration window.
        /// </summary>
        private FpSpread Open(string menuId, string month, string year, int appendix = -1)
        {
            TestInstall.Make("htkk_fillin", "0101234567");
            main = new frmHTKKSystems();
            main.Show();
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu" + menuId).PerformClick();
            frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
            Button ok = (Button)period.Controls.Find("btnDongY", true)[0];
            if (month != null) ((MaskedTextBox)period.Controls.Find("mskMonth", true)[0]).Text = month;
            if (year != null)
            {
                MaskedTextBox yearBox = (MaskedTextBox)period.Controls.Find("mskYear", true)[0];
                yearBox.Text = year;
                yearBox.Focus();
                ok.Focus();
            }
            if (appendix >= 0)
                ((FpSpread)period.Controls.Find("axfpsPhuLuc", true)[0]).Sheets[0].Cells[appendix, 0].Value = true;
            ok.PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }
    }
}
