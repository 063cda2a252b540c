/*
 * Drives the real main window to save 04/GTGT and PIT voucher-list declarations, then checks what
 * lands in the taxpayer's data folder and what comes back. Each test gets a fresh install whose
 * data folder is kept in folder. The constructor shows the main window and starts a timer that
 * closes every visible message box and records its text in messages, which tests clear before the
 * step they check. Open picks a menu item and returns the period dialog, and OpenQuarter fills
 * that dialog for a quarter. Click, Type and Spread then work on the declaration window the dialog
 * leaves in WinSettings.myWinToKhai.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Implement;
using Xunit;

namespace HTKK.Tests
{
    /// <summary>
    /// Saving a declaration and opening it again, as a user does it: an install of the shipped
    /// data with one taxpayer, the program's own setup, the main window, a form picked in its
    /// menu, the period dialog and the declaration window's buttons. Message boxes are answered
    /// as they show and their texts kept.
    /// </summary>
    [Collection("WorkingFolder")]
    [CloseForms]
    public class SaveTests : IDisposable
    {
        /// <summary>
        /// Tax code of the one taxpayer the install is made with; it also names that taxpayer's
        /// data folder.
        /// </summary>
        private const string Mst = "0100109106";
        /// <summary>
        /// Working folder as it was when the test class was built, put back in Dispose.
        /// </summary>
        private readonly string cwd = Environment.CurrentDirectory;
        /// <summary>
        /// Where saved declarations are written, DataFiles\&lt;Mst&gt; under the install root; the
        /// tests look for their file names here.
        /// </summary>
        private readonly string folder;
        private readonly frmHTKKSystems main;
        /// <summary>
        /// A WinForms timer ticks only while a message loop runs on this thread, such as a modal
        /// box's own loop or Application.DoEvents, so every 50 ms it answers the boxes showing
        /// then.
        /// </summary>
        private readonly Timer answer = new Timer { Interval = 50 };
        private readonly List<string> messages = new List<string>();

        public SaveTests()
        {
            folder = Path.Combine(TestInstall.Make("htkk_save", Mst), "DataFiles", Mst);
            main = new frmHTKKSystems();
            main.Show();
            answer.Tick += delegate
            {
                // ToList takes a snapshot first, since closing a box changes Application.OpenForms
                // while it is being walked.
                foreach (frmMessage box in Application.OpenForms.OfType<frmMessage>().Where(f => f.Visible).ToList())
                {
                    // Controls.Find with true searches nested controls, and [0] throws if the box
                    // has no lblMessage label.
                    messages.Add(box.Controls.Find("lblMessage", true)[0].Text);
                    box.Close();
                }
            };
            answer.Start();
        }

        public void Dispose()
        {
            // The timer is disposed first so no tick runs against a disposed main window.
            answer.Dispose();
            main.Dispose();
            Environment.CurrentDirectory = cwd;
        }

        [Fact]
        public void SavedDeclarationReopensWithItsValuesAndItsSupplementStartsFromThem()
        {
            // 04/GTGT for quarter 4 of 2021 with its appendix, a table of goods with reduced tax.
            OpenQuarter(4, 2021, true);
            SheetView declaration = Spread().Sheets[0], appendix = Spread().Sheets[1];
            declaration.Cells[40, 16].Value = 1000000;
            declaration.Cells[42, 16].Value = 2000000;
            // The reduced tax typed over its formula.
            Type(Spread(), 42, 25, "16000");
            appendix.Cells[19, 2].Text = "Hàng A";
            appendix.Cells[19, 3].Value = 500000;
            Click("btnGhi");
            Click("btnDong");
            // The name follows the pattern the file-name test checks: Q, the two-digit quarter,
            // the year, then 250; the appendix is saved to its own file with the PL_GIAMTHUE_
            // prefix.
            Assert.True(File.Exists(Path.Combine(folder, "04_GTGT_Q042021_250.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "PL_GIAMTHUE_04_GTGT_Q042021_250.xml")));

            // The same form and period again: the saved values, the appendix with its row.
            OpenQuarter(4, 2021, false);
            declaration = Spread().Sheets[0];
            appendix = Spread().Sheets[1];
            Assert.True(appendix.Visible);
            // Row 46 reads 3.000.000 = 1.000.000 + 2.000.000 after the reopen, and the values set
            // as plain numbers show with dot separators.
            Assert.Equal(new[] { "1.000.000", "2.000.000", "3.000.000" }, new[] { 40, 42, 46 }.Select(r => declaration.Cells[r, 16].Text));
            // The typed 16.000 survives the reopen in place of the formula's value.
            Assert.Equal("16.000", declaration.Cells[42, 25].Text);
            Assert.Equal(new[] { "Hàng A", "500.000" }, new[] { appendix.Cells[19, 2].Text, appendix.Cells[19, 3].Text });
            Click("btnDong");

            // Its first supplementary filing starts from the declaration.
            frmHTKKPeriod dialog = Open("71");
            Box<CheckBox>(dialog, "chkTKQuy").Checked = true;
            // Index 3 is quarter 4, the list being 0-based, as in OpenQuarter.
            Box<ComboBox>(dialog, "cbbQuy").SelectedIndex = 3;
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2021";
            // With the supplementary option chosen, the assertion checks that the new filing's
            // first sheet starts with the saved original's row 40.
            Box<RadioButton>(dialog, "OptBosung").Checked = true;
            Box<Button>(dialog, "btnDongY").PerformClick();
            Assert.Equal("1.000.000", Spread().Sheets[0].Cells[40, 16].Text);
        }

        [Fact]
        public void RowLeftEmptyInTheVoucherListIsDroppedWhenSaved()
        {
            // The PIT voucher list of 05/2024: its row filled, a second row added (F5) and left empty.
            frmHTKKPeriod dialog = Open("F1");
            Box<MaskedTextBox>(dialog, "mskMonth").Text = "05";
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2024";
            Box<Button>(dialog, "btnDongY").PerformClick();
            SheetView sheet = Spread().Sheets[0];
            sheet.Cells[11, 3].Text = "AA/2024/0001";
            sheet.Cells[11, 8].Value = 1500000;
            // A second row is inserted at row 12 of the first sheet's table and left empty.
            WinSpreadProcess.InsertTableRow(sheet, 12, -1, 12, -1, -1, WinSettings.ToKhaiInfo.SheetInfos[0], 0);
            Click("btnGhi");
            // The May 2024 list is saved as 052024 with suffix 100. Each RowData value is
            // '#'-separated with the voucher number first, and only one RowData is expected, so
            // the empty row must be left out.
            XDocument saved = XDocument.Load(Path.Combine(folder, "BK_CTKT_TNCN_052024_100.xml"));
            Assert.Equal(new[] { "AA/2024/0001" }, saved.Descendants("RowData").Select(r => r.Value.Split('#')[0]));
        }

        [Fact]
        public void FileNameCarriesTheMonthTheQuarterOrTheSupplementNumber()
        {
            WinSettings.MenuID = "71";
            HTKKPeriodInfo month = new HTKKPeriodInfo { menuID = "71", LoaiToKhai = "C", KieuKy = "M", Thang = "05", Nam = "2024", ThuHo = "" };
            HTKKPeriodInfo quarter = new HTKKPeriodInfo { menuID = "71", LoaiToKhai = "C", KieuKy = "Q", Quy = "2", Nam = "2024", ThuHo = "" };
            HTKKPeriodInfo supplement = new HTKKPeriodInfo { menuID = "71", LoaiToKhai = "B", SoLan = "2", KieuKy = "Q", Quy = "2", Nam = "2024", ThuHo = "" };
            // Traced: month 05 of 2024 gives 052024, and quarter 2 gives Q022024 with the quarter
            // padded to two digits. Version 2.5.0 loses its dots to 250, LoaiToKhai B with SoLan 2
            // adds the bs2_ prefix, and the folder argument goes in front unchanged.
            Assert.Equal(@"F\04_GTGT_052024_250.xml", WinDoWorkEvent.GetFileNameBySheet(month, "04_GTGT", @"F\", "2.5.0"));
            Assert.Equal(@"F\04_GTGT_Q022024_250.xml", WinDoWorkEvent.GetFileNameBySheet(quarter, "04_GTGT", @"F\", "2.5.0"));
            Assert.Equal(@"F\bs2_04_GTGT_Q022024_250.xml", WinDoWorkEvent.GetFileNameBySheet(supplement, "04_GTGT", @"F\", "2.5.0"));
        }

        [Fact]
        public void MonthOfASavedQuarterIsRefused()
        {
            // An empty quarter 2 of 2024 (April to June) is saved so that May falls inside a saved
            // quarter.
            OpenQuarter(2, 2024, false);
            Click("btnGhi");
            Click("btnDong");

            frmHTKKPeriod dialog = Open("71");
            Box<MaskedTextBox>(dialog, "mskMonth").Text = "05";
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2024";
            // Cleared here so that only the refusal raised by OK is kept, not boxes left from the
            // save.
            messages.Clear();
            Box<Button>(dialog, "btnDongY").PerformClick();
            Application.DoEvents();
            Assert.Equal(new[] { "Đã có tờ khai quý chứa tháng này, không kê khai theo tháng được." }, messages);
            Assert.True(dialog.Visible);
        }

        [Fact]
        public void LookUpListsTheSavedDeclarationsOfTheTaxpayer()
        {
            OpenQuarter(2, 2024, false);
            Click("btnGhi");
            Click("btnDong");

            // The map file sits in DataFiles, one level above the taxpayer's folder. Its one Map
            // entry covers 04/GTGT by quarter, with a validity range that takes in the saved
            // period and the data file prefix 04_GTGT.
            string map = Path.Combine(folder, "..", "map.xml");
            File.WriteAllText(map, "<Root><Map ID=\"71\" Caption=\"04/GTGT\" LoaiTK=\"Q\">" +
                "<Validity StartDate=\"01/01/2014\" EndDate=\"31/12/2099\" DataFile=\"04_GTGT\"/></Map></Root>");
            // Lookup input has one row per file in the taxpayer folder, holding FileName and the
            // full PathFile.
            DataTable files = new DataTable();
            files.Columns.Add("FileName");
            files.Columns.Add("PathFile");
            foreach (string file in Directory.GetFiles(folder)) files.Rows.Add(Path.GetFileName(file), file);
            HTKKTraCuuImpl lookUp = HTKKFactory.GetInstanceHTKKTraCuu();
            List<HTKKTraCuuInfo> found = lookUp.GetListDataSelect(files, lookUp.GetDictDataByMapFileXml(map));

            // Assert.Single needs exactly one match, the quarter file just saved.
            HTKKTraCuuInfo saved = Assert.Single(found);
            Assert.Equal(new[] { "04_GTGT_Q022024_250.xml", "04/GTGT", "Quý 2/2024", "C", "250" },
                new[] { saved.FileName, saved.Caption, saved.KyTinhThueShow, saved.LoaiTK, saved.VersionXML });
        }

        // 04/GTGT by quarter opened in the declaration window, its appendix ticked when asked
        // (the list ticks by itself the appendices saved for the period).
        private void OpenQuarter(int quarter, int year, bool appendix)
        {
            frmHTKKPeriod dialog = Open("71");
            Box<CheckBox>(dialog, "chkTKQuy").Checked = true;
            // The quarter box is 0-based, so quarter 4 is index 3.
            Box<ComboBox>(dialog, "cbbQuy").SelectedIndex = quarter - 1;
            Box<MaskedTextBox>(dialog, "mskYear").Text = year.ToString();
            // Focus moves from the year box to OK, as a user tabbing out of the year would; the
            // appendix list is ticked only after that.
            Box<MaskedTextBox>(dialog, "mskYear").Focus();
            Box<Button>(dialog, "btnDongY").Focus();
            // Cell (0,0) of the dialog's appendix list is the tick of its first appendix.
            if (appendix) Box<FpSpread>(dialog, "axfpsPhuLuc").Sheets[0].Cells[0, 0].Value = true;
            Box<Button>(dialog, "btnDongY").PerformClick();
        }

        private frmHTKKPeriod Open(string menuId)
        {
            // Menu items are found by the name mnu plus the menu ID. DoEvents lets the click's
            // work finish before the dialog is looked for in panelMain, and Single throws unless
            // exactly one is there.
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu" + menuId).PerformClick();
            Application.DoEvents();
            return main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
        }

        private static FpSpread Spread()
        {
            // The window is looked up afresh on each call, so a declaration window opened again
            // after btnDong is the one used.
            return Box<FpSpread>(WinSettings.myWinToKhai, "winFpSpread");
        }

        // A value typed in a cell of the first sheet as a user types it (F2, the text, Enter).
        private static void Type(FpSpread spread, int row, int col, string text)
        {
            // Only the first sheet is typed into; it is made active and the cell selected before
            // editing starts.
            spread.ActiveSheetIndex = 0;
            spread.ActiveSheet.SetActiveCell(row, col);
            // OnKeyDown and ProcessCmdKey are protected on Control, so they are invoked by
            // reflection. F2 starts editing, which puts a TextBox editor among the spread's child
            // controls, and Single throws unless there is exactly one.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(spread, new object[] { new KeyEventArgs(Keys.F2) });
            spread.Controls.OfType<TextBox>().Single().Text = text;
            // Enter goes through ProcessCmdKey with an empty Message to commit the edit, so the
            // value arrives as a typed entry rather than being set on the cell directly.
            typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(spread, new object[] { new Message(), Keys.Enter });
        }

        // A button of the declaration window's toolbar.
        private static void Click(string name)
        {
            // DoEvents after the click lets queued work and the timer's answers to message boxes
            // run before the test goes on.
            Box<Button>(WinSettings.myWinToKhai, name).PerformClick();
            Application.DoEvents();
        }

        private static T Box<T>(Control owner, string name) where T : Control
        {
            // [0] takes the first nested match and throws when there is none.
            return (T)owner.Controls.Find(name, true)[0];
        }
    }
}
