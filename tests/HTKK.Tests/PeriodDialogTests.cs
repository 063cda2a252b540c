using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    /// <summary>
    /// The period dialog as a user reaches it: an install of the shipped menu, templates and
    /// catalogues with one taxpayer, the program's own setup (Program.Init), the main window and a
    /// form picked in its menu; the dialog is driven through its own boxes and OK button. Message
    /// boxes are answered as they show and their texts kept.
    /// </summary>
    [Collection("WorkingFolder")]
    [CloseForms]
    public class PeriodDialogTests : IDisposable
    {
        private const string Mst = "0100109106";
        private readonly string cwd = Environment.CurrentDirectory;
        private readonly frmHTKKSystems main;
        private readonly Timer answer = new Timer { Interval = 50 };
        private readonly List<string> messages = new List<string>();

        public PeriodDialogTests()
        {
            TestInstall.Make("htkk_period", Mst);
            main = new frmHTKKSystems();
            main.Show();
            answer.Tick += delegate
            {
                foreach (frmMessage box in Application.OpenForms.OfType<frmMessage>().Where(f => f.Visible).ToList())
                {
                    messages.Add(box.Controls.Find("lblMessage", true)[0].Text);
                    box.Close();
                }
            };
            answer.Start();
        }

        public void Dispose()
        {
            answer.Dispose();
            main.Dispose();
            Environment.CurrentDirectory = cwd;
        }

        // The form picked in the main window's menu (its period layout changed first when given).
        private frmHTKKPeriod Open(string menuId, string kieuKy = null)
        {
            if (kieuKy != null)
                ((XmlElement)WinSettings.xmlDocMenu.SelectSingleNode("/Root/Menu[@ID='" + menuId + "']")).SetAttribute("KieuKy", kieuKy);
            TestInstall.MenuItems(main.MainMenuStrip.Items).Single(i => i.Name == "mnu" + menuId).PerformClick();
            Application.DoEvents();
            return main.Controls.Find("panelMain", true)[0].Controls.OfType<frmHTKKPeriod>().Single();
        }

        private static T Box<T>(Control dialog, string name) where T : Control
        {
            return (T)dialog.Controls.Find(name, true).Single();
        }

        private void Ok(frmHTKKPeriod dialog)
        {
            messages.Clear();
            Box<Button>(dialog, "btnDongY").PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void MonthQuarterAndFromToPeriodsAreAcceptedAsThePeriodInfo()
        {
            // 04/GTGT by month
            frmHTKKPeriod dialog = Open("71");
            Box<MaskedTextBox>(dialog, "mskMonth").Text = "05";
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2024";
            Ok(dialog);
            HTKKPeriodInfo period = WinSettings.TTPeriodInfo;
            Assert.Empty(messages);
            Assert.Equal(new[] { "71", "M", "05/2024", "01/05/2024", "31/05/2024", "C" },
                new[] { period.menuID, period.KieuKy, period.kyKKhai, period.TuNgay, period.DenNgay, period.LoaiToKhai });

            // the withholding list by quarter: ticking the quarter shows its box instead of the month
            dialog = Open("F1");
            Box<CheckBox>(dialog, "chkTKQuy").Checked = true;
            Assert.True(Box<ComboBox>(dialog, "cbbQuy").Visible);
            Assert.False(Box<MaskedTextBox>(dialog, "mskMonth").Visible);
            Box<ComboBox>(dialog, "cbbQuy").SelectedIndex = 2;
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2024";
            Ok(dialog);
            period = WinSettings.TTPeriodInfo;
            Assert.Empty(messages);
            Assert.Equal(new[] { "F1", "Q", "3/2024", "01/07/2024", "30/09/2024" },
                new[] { period.menuID, period.KieuKy, period.kyKKhai, period.TuNgay, period.DenNgay });

            // the same form in the from-date to-date layout
            dialog = Open("F1", "22");
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2024";
            Box<MaskedTextBox>(dialog, "mskTuNgay").Text = "01/03/2024";
            Box<MaskedTextBox>(dialog, "mskDenNgay").Text = "15/04/2024";
            Ok(dialog);
            period = WinSettings.TTPeriodInfo;
            Assert.Empty(messages);
            Assert.Equal(new[] { "D_D", "2024", "01/03/2024", "15/04/2024" },
                new[] { period.KieuKy, period.kyKKhai, period.TuNgay, period.DenNgay });
        }

        [Fact]
        public void WrongMonthIsRefusedWithItsMessageAndTheDialogStays()
        {
            frmHTKKPeriod dialog = Open("71");
            Box<MaskedTextBox>(dialog, "mskMonth").Text = "13";
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2024";
            Ok(dialog);
            Assert.Equal(new[] { HTKKFile.GetMessage("0062") }, messages);
            Assert.False(dialog.IsDisposed);
            Assert.True(dialog.Visible);
        }

        [Fact]
        public void AppendixTickedInTheListIsWorkedOn()
        {
            // 02/TNDN of 2021: its second appendix (the 2021 reduction) is ticked in the list
            frmHTKKPeriod dialog = Open("73");
            Box<MaskedTextBox>(dialog, "mskYear").Text = "2021";
            Box<MaskedTextBox>(dialog, "mskYear").Focus();
            Box<Button>(dialog, "btnDongY").Focus();
            SheetView list = Box<FpSpread>(dialog, "axfpsPhuLuc").Sheets[0];
            Assert.Equal(new[] { "PL 02-1-TNDN", "PL 02-2-TNDN" }, new[] { list.Cells[0, 1].Text, list.Cells[1, 1].Text });
            list.Cells[1, 0].Value = true;
            Ok(dialog);
            Assert.Empty(messages);
            Assert.True(WinSettings.DicSheet.ContainsKey("PL 02-2-TNDN"));
            Assert.False(WinSettings.DicSheet.ContainsKey("PL 02-1-TNDN"));
        }
    }
}
