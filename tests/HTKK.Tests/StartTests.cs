/*
 * Tests that start the program against a fresh install in a temp folder and check what the main
 * window builds from the shipped data. Run makes the install with one taxpayer, shows
 * frmHTKKSystems and passes it to the test, then puts the process-wide working folder back,
 * because TestInstall.Make moves it. The conversion test needs no window: it writes its own saved
 * declaration and ConvertDataCommon.xml and runs Program.Init again. The form tests click menu
 * items, accept the period dialogs, and read the sheets and business class that WinSettings holds
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using FarPoint.Win.Spread;
using Xunit;

namespace HTKK.Tests
{
    // The program's start, as a user starts it: the working folder is Project of an install with the
    // shipped menu and form templates and one taxpayer, and Program's own setup runs.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class StartTests
    {
        /// <summary>
        /// The working folder is saved before the install moves it and restored in finally, so it
        /// comes back even when Make, the window or the test throws.
        /// </summary>
        private static void Run(Action<frmHTKKSystems> use)
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                // Make comes before the window is built, so the window starts in the install's
                // Project folder with Init already run on the shipped data.
                TestInstall.Make("htkk_start", "0101234567", "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/>");
                using (frmHTKKSystems main = new frmHTKKSystems())
                {
                    // Showing the window fires its Load, as a real start does, before the test
                    // looks for its menu items and controls.
                    main.Show();
                    use(main);
                }
            }
            finally
            {
                // Later tests in the WorkingFolder collection resolve relative paths from this
                // folder.
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void MenuListsTheFormsOfMenuXmlUnderTheirGroups()
        {
            Run(main =>
            {
                // The tax code written into HEADER.xml by Make has reached WinSettings during
                // start-up.
                Assert.Equal("0101234567", WinSettings.HTKKHeaderInfo.mst);
                // The path is relative, so this is the install's Project copy of Menu.xml.
                XElement[] menus = XDocument.Load("Menu.xml").Root.Elements("Menu").ToArray();
                // Each entry is turned into "caption < parent caption". A top-level entry whose
                // ParentID matches no ID gets a null parent, and concatenating null gives "Caption
                // < ". That matches a top-level menu item, whose OwnerItem is null.
                var expected = menus.Select(m => (string)m.Attribute("Caption") + " < " +
                    (string)menus.Where(p => (string)p.Attribute("ID") == (string)m.Attribute("ParentID")).Select(p => p.Attribute("Caption")).FirstOrDefault());
                var shown = TestInstall.MenuItems(main.MainMenuStrip.Items).Where(i => i.Name != "mnuCongCu" && (i.OwnerItem == null || i.OwnerItem.Name != "mnuCongCu")).Select(i => i.Text + " < " + (i.OwnerItem == null ? null : i.OwnerItem.Text));
                // Both lists are sorted, so order is ignored but counts are not: a caption pair
                // that occurs twice in Menu.xml must also be shown twice.
                Assert.Equal(expected.OrderBy(s => s), shown.OrderBy(s => s));
            });
        }

        /// <summary>
        /// Each row gives a saved section, the rest of an ID 71 item in ConvertDataCommon.xml, and
        /// text the rewritten file must contain.
        /// </summary>
        [Theory]
        [InlineData("<Section Dynamic=\"0\"><Cells><Cell Path=\"CTieuTKhaiChinh/ct21\" Value=\"5\"/></Cells></Section>",
            "Type=\"6\" SheetIndex=\"0\" MCTPath=\"CTieuTKhaiChinh/ct21\" Attribute=\"Value\" ValueStatic=\"0\"", "Value=\"0\"")]
        // The province name comes from the tax office code.
        [InlineData("<Section Dynamic=\"1\"><RowInfo><Cell Path=\"maCQT\"/><Cell Path=\"tenTinh\"/></RowInfo><RowData>80500###</RowData></Section>",
            "Type=\"3\" SheetIndex=\"0\" MaCQTCapCucPath=\"maCQT\" TenTinhPath=\"tenTinh\"", "<RowData>80500###An Giang</RowData>")]
        public void StartUpConversionOfConvertDataCommonIsAppliedToTheSavedDeclaration(string section, string item, string expected)
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                // Make already runs Init once, before these files exist; the second Init below is
                // the one that sees them.
                string root = TestInstall.Make("htkk_convert", "0101234567");
                // The saved declaration goes in the taxpayer's folder beside HEADER.xml.
                string saved = Path.Combine(root, "DataFiles", "0101234567", "04_GTGT_Q022024_250.xml");
                File.WriteAllText(saved, "<Sections>" + section + "</Sections>");
                // This goes into the working folder, which is the install's Project folder, and
                // overwrites any copy shipped there.
                File.WriteAllText("ConvertDataCommon.xml", "<Sections><Section><Items><Item ID=\"71\" " + item + "/></Items></Section></Sections>");
                Program.Init();
                // Contains checks only the converted part. In the first row, ct21's Value 5
                // becomes 0; in the second, the empty tenTinh column after the ### separators gets
                // the province name.
                Assert.Contains(expected, File.ReadAllText(saved));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        /// <summary>
        /// Each row gives a menu ID, the business class's short name, and the sheet names in order
        /// joined with '|', with Header last.
        /// </summary>
        [Theory]
        [InlineData("71", "Gtgt04Nckt250", "04-GTGT|PL giảm thuế GTGT|Header")]
        [InlineData("F6", "Tbvmt01Nckt201", "01-TBVMT|PL 01-1-TBVMT|Header")]
        [InlineData("73", "Tndn02Nckt250", "02-TNDN|PL 02-1-TNDN|PL 02-2-TNDN|Header")]
        [InlineData("03", "CorporateTax03Form", "03-TNDN|PL 03-1A-TNDN|PL 03-1B-TNDN|PL 03-1C-TNDN|Header")]
        [InlineData("F1", "PersonalIncomeTaxDeductionSheet", "BK-CTKT-TNCN|Header")]
        [InlineData("HKD", "BusinessTaxDeclarationSheet01", "01-CNKD|PL 01-1-CNKD|PL 01-2-CNKD|PL 01-3-CNKD|Header")]
        [InlineData("F2", "BusinessLineForm272", "01-DK-KTQ|Header")]
        [InlineData("V1", "InvoiceUsageSheet", "BC-NHAN-HD|Header")]
        [InlineData("F4", "Ntnn03Nckt202", "03-NTNN|Header")]
        public void EachShippedFormOpensFromTheMenuWithItsSheetsAndBusinessClass(string menuId, string className, string sheets)
        {
            Run(main =>
            {
                // Single fails if no item, or more than one, is named "mnu" plus the ID.
                TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu" + menuId).PerformClick();
                // ToList copies the dialogs first, because accepting one can remove it from the
                // panel while the loop is still going. A form that opens no period dialog simply
                // skips the loop.
                foreach (frmHTKKPeriod period in main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().ToList())
                    ((Button)period.Controls.Find("btnDongY", true)[0]).PerformClick();
                FpSpread spread = (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
                // Names are compared in order, and hidden sheets count too.
                Assert.Equal(sheets.Split('|'), spread.Sheets.Cast<SheetView>().Select(s => s.SheetName));
                Assert.Equal("TAX.HTKK.Business." + className, WinSettings.InstanceClass.GetType().FullName);
            });
        }

        [Fact]
        public void FormPickedWithAPeriodOpensItsDeclarationWithItsSheetsAndBusinessClass()
        {
            Run(main =>
            {
                // 02/TNDN for 2021 with its second appendix ticked in the period dialog.
                TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu73").PerformClick();
                // The click records the menu ID before the period is accepted.
                Assert.Equal("73", WinSettings.MenuID);
                // Single: exactly one period dialog is expected in the panel.
                frmHTKKPeriod period = main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
                ((CheckBox)period.Controls.Find("chkTKLanPS", true)[0]).Checked = false;
                MaskedTextBox year = (MaskedTextBox)period.Controls.Find("mskYear", true)[0];
                Button ok = (Button)period.Controls.Find("btnDongY", true)[0];
                year.Text = "2021";
                // Focus moves into the year box and then to the button, as when a user leaves the
                // box, so whatever is tied to leaving it runs before the click.
                year.Focus();
                ok.Focus();
                ((FpSpread)period.Controls.Find("axfpsPhuLuc", true)[0]).Sheets[0].Cells[1, 0].Value = true;
                ok.PerformClick();

                // The spread is searched under the main window, so the declaration window is
                // hosted inside it.
                FpSpread spread = (FpSpread)main.Controls.Find("winFpSpread", true)[0];
                Assert.Same(WinSettings.myWinToKhai, spread.FindForm());
                Assert.Equal(new[] { "02-TNDN", "PL 02-1-TNDN", "PL 02-2-TNDN", "Header" }, spread.Sheets.Cast<SheetView>().Select(s => s.SheetName));
                // Only the main sheet and the ticked appendix are visible; the unticked PL
                // 02-1-TNDN and Header exist but are hidden.
                Assert.Equal(new[] { "02-TNDN", "PL 02-2-TNDN" }, spread.Sheets.Cast<SheetView>().Where(s => s.Visible).Select(s => s.SheetName));
                Assert.Equal("TAX.HTKK.Business.Tndn02Nckt250", WinSettings.InstanceClass.GetType().FullName);
                // The class's AutoBindData_0 ran: the rate [34] (AW72) is locked while [33] (AW69) is 0,
                // and [35] (AW73) reads the ticked appendix.
                Assert.True(spread.Sheets[0].Cells[71, 48].Locked);
                // Indexes are 0-based: AW is column 48 (A–Z are 0–25, AA is 26, AW is 26+22) and
                // row 73 is 72.
                Assert.Equal("BF82", spread.Sheets[0].Cells[72, 48].Formula);
            });
        }
    }
}
