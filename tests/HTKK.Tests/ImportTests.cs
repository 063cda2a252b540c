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
    // The import of a declaration from an XML file into the open form (toolbar "Nhập XML"), on the
    // shipped list of PIT vouchers (menu F1: a table of vouchers, the totals and the total in words
    // below it). It changes the working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class ImportTests
    {
        private const string Mst = "0101234567";
        private static string root;

        [Fact]
        public void ExportedDeclarationImportedIntoAnEmptyFormShowsTheSameValues()
        {
            Run(() =>
            {
                FpSpread spread = OpenF1();
                SheetView sheet = spread.Sheets[0];
                Voucher(sheet, 11, "CT001", 1000, 500);
                WinSpreadProcess.InsertTableRow(sheet, 12, -1, 12, -1, -1, WinSettings.ToKhaiInfo.SheetInfos[0], 0);
                Voucher(sheet, 12, "CT002", 2000, 700);
                string file = Path.Combine(root, "bk.xml");
                Assert.Equal("", WinDoWorkEvent.WinDoWorkExportXML(spread, file));
                WinSettings.myWinToKhai.Close();

                spread = OpenF1();
                Assert.Equal("", spread.Sheets[0].Cells[11, 3].Text);
                Assert.Empty(ClickImport(file));
                sheet = spread.Sheets[0];
                Assert.Equal(new[] { "CT001", "CT002" }, new[] { sheet.Cells[11, 3].Text, sheet.Cells[12, 3].Text });
                Assert.Equal(new[] { "1.000", "2.000" }, new[] { sheet.Cells[11, 8].Text, sheet.Cells[12, 8].Text });
                // The cells below the table moved down by the added row: the total in words.
                Assert.Equal("Một nghìn hai trăm đồng", sheet.Cells[15, 3].Text);
                Assert.Equal("", sheet.Cells[16, 3].Text);
                string again = Path.Combine(root, "again.xml");
                Assert.Equal("", WinDoWorkEvent.WinDoWorkExportXML(spread, again));
                Assert.Equal(Declaration(file), Declaration(again));
            });
        }

        [Theory]
        [InlineData("0100109106", "91", "Tệp XML không cùng mã số thuế hoặc kỳ kê khai với tờ khai đang mở.")]
        [InlineData(Mst, "04", "Tệp XML không phải tờ khai của mẫu đang mở.")]
        public void FileOfAnotherTaxpayerOrFormIsRefused(string mst, string maTKhai, string message)
        {
            Run(() =>
            {
                FpSpread spread = OpenF1();
                string file = Path.Combine(root, "other.xml");
                File.WriteAllText(file,
                    "<HSoThueDTu xmlns=\"http://kekhaithue.gdt.gov.vn/TKhaiThue\"><HSoKhaiThue><TTinChung><TTinTKhaiThue>" +
                    "<TKhaiThue><maTKhai>" + maTKhai + "</maTKhai></TKhaiThue><NNT><mst>" + mst + "</mst></NNT></TTinTKhaiThue></TTinChung>" +
                    "<CTieuTKhaiChinh><ChungTu><DSChungTu><ChungTuKT><soChungTu>CT009</soChungTu></ChungTuKT></DSChungTu></ChungTu></CTieuTKhaiChinh>" +
                    "</HSoKhaiThue></HSoThueDTu>");
                Assert.Equal(new[] { message }, ClickImport(file));
                Assert.Equal("", spread.Sheets[0].Cells[11, 3].Text);
            });
        }

        [Fact]
        public void SheetInfosTakeTheNodeThatHoldsMostOfTheSheetsPaths()
        {
            Run(() =>
            {
                OpenF1();
                // Two declarations in one file: the first holds only the first total, the second
                // the voucher list and both totals.
                string file = Path.Combine(root, "two.xml");
                File.WriteAllText(file,
                    "<Goi><HSoThueDTu><HSoKhaiThue><CTieuTKhaiChinh><ChungTu><tongSoThueKT>1</tongSoThueKT></ChungTu></CTieuTKhaiChinh></HSoKhaiThue></HSoThueDTu>" +
                    "<HSoThueDTu><HSoKhaiThue><CTieuTKhaiChinh><ChungTu><DSChungTu><ChungTuKT><soChungTu>CT002</soChungTu></ChungTuKT></DSChungTu>" +
                    "<tongSoThueKT>2</tongSoThueKT><tongSoTienThue>3</tongSoTienThue></ChungTu></CTieuTKhaiChinh></HSoKhaiThue></HSoThueDTu></Goi>");
                var sheet = WinDoWorkEvent.WinDoWorkImportXmlToSheetInfos(file)[0];
                Assert.Equal("2", sheet.StaticCells.Single(c => c.Path.EndsWith("tongSoThueKT")).Value);
                Assert.Equal("CT002", sheet.Tables[0].RowsValues[0].RowValue[0]);
            });
        }

        private static void Voucher(SheetView sheet, int row, string number, int withheld, int tax)
        {
            sheet.Cells[row, 3].Text = number;
            sheet.Cells[row, 8].Value = withheld;
            sheet.Cells[row, 11].Text = "754";
            sheet.Cells[row, 15].Text = "1001";
            sheet.Cells[row, 19].Text = "101";
            sheet.Cells[row, 20].Value = tax;
        }

        /// <summary>The declaration's own part of an exported file (the date of the export left out).</summary>
        private static string Declaration(string file)
        {
            return XDocument.Load(file).Descendants().First(e => e.Name.LocalName == "CTieuTKhaiChinh").ToString();
        }

        /// <summary>
        /// An install in a temp folder with the shipped data and one taxpayer, the program set up
        /// as Main does.
        /// </summary>
        private static void Run(Action use)
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                root = TestInstall.Make("htkk_import", Mst, "<Cell PropertyInfo=\"tenNNT\" Value=\"Công ty An Bình\"/>");
                using (frmHTKKSystems main = new frmHTKKSystems())
                {
                    main.Show();
                    use();
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        /// <summary>The list of PIT vouchers opened as the menu and the period dialog open it.</summary>
        private static FpSpread OpenF1()
        {
            frmHTKKSystems main = WinSettings.myHTKKSystems;
            ToolStripMenuItem group = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "mnuN_TNCN");
            group.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Name == "mnuF1").PerformClick();
            ((Button)main.Controls.Find("btnDongY", true)[0]).PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }

        /// <summary>
        /// Clicks the toolbar's import and picks the file in the file dialog; returns the texts of
        /// the messages shown (each closed).
        /// </summary>
        private static List<string> ClickImport(string file)
        {
            var shown = new List<string>();
            // The dialog opens on the desktop folder, which must exist.
            string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", root);
            try
            {
                using (Timer timer = new Timer { Interval = 50 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        {
                            if (!form.Visible) continue;
                            Control[] label = form.Controls.Find("lblMessage", true);
                            if (label.Length > 0)
                            {
                                shown.Add(label[0].Text);
                                form.Close();
                            }
                            Control caption = form.Controls.Cast<Control>().FirstOrDefault(c => c.Text == "File name:");
                            if (caption != null && form.Tag == null)
                            {
                                form.Tag = file;
                                form.Controls.OfType<ComboBox>().OrderBy(c => Math.Abs(c.Top - caption.Top)).First().Text = file;
                                Button open = form.Controls.OfType<Button>().Single(b => b.Text == "Open");
                                form.BeginInvoke((Action)open.PerformClick);
                            }
                        }
                    };
                    timer.Start();
                    ((Button)WinSettings.myWinToKhai.Controls.Find("btnNhapXML", true)[0]).PerformClick();
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            }
            return shown;
        }
    }
}
