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
    // shipped 04/GTGT with its appendix (menu 71), the list of PIT vouchers (menu F1) and the
    // invoice report (menu V1) offered to 01/TBVMT (menu F6). It changes the working folder, so it
    // shares its collection.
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
                // 04/GTGT of 11/2021 with its appendix: two goods whose tax is reduced.
                FpSpread spread = Open("mnuN_GTGT", "mnu71", Period(true));
                spread.Sheets[0].Cells[40, 16].Value = 5000000;
                spread.Sheets[0].Cells[42, 16].Value = 1000000;
                SheetView appendix = spread.Sheets[1];
                Goods(appendix, 19, "Hàng A", 300000, "1");
                // A second row under the first, added as the sheet adds one.
                WinSpreadProcess.InsertTableRow(appendix, 20, -1, 20, -1, -1, WinSettings.ToKhaiInfo.SheetInfos[1], 0);
                Goods(appendix, 20, "Hàng B", 500000, "2");
                Click("btnKiemTra", null);
                string file = Path.Combine(root, "04_GTGT.xml");
                Assert.Equal("", WinDoWorkEvent.WinDoWorkExportXML(spread, file));
                WinSettings.myWinToKhai.Close();

                // The same period opened without the appendix: the file brings it.
                spread = Open("mnuN_GTGT", "mnu71", Period(false));
                Assert.False(spread.Sheets[1].Visible);
                Assert.Empty(Click("btnNhapXML", file));
                Assert.Equal(new[] { "5.000.000", "1.000.000" }, new[] { spread.Sheets[0].Cells[40, 16].Text, spread.Sheets[0].Cells[42, 16].Text });
                appendix = spread.Sheets[1];
                Assert.True(appendix.Visible);
                Assert.Equal(new[] { "Hàng A", "Hàng B" }, new[] { appendix.Cells[19, 2].Text, appendix.Cells[20, 2].Text });
                // The class names the rates of the codes read (FinishImportXML).
                Assert.StartsWith("2%", appendix.Cells[20, 4].Text);
                // The totals below the table's empty row moved down by the added row, not further.
                Assert.Equal(new[] { "", "800.000" }, new[] { appendix.Cells[21, 3].Text, appendix.Cells[22, 3].Text });
                Click("btnKiemTra", null);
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
                FpSpread spread = Open("mnuN_TNCN", "mnuF1", null);
                string file = Path.Combine(root, "other.xml");
                File.WriteAllText(file,
                    "<HSoThueDTu xmlns=\"http://kekhaithue.gdt.gov.vn/TKhaiThue\"><HSoKhaiThue><TTinChung><TTinTKhaiThue>" +
                    "<TKhaiThue><maTKhai>" + maTKhai + "</maTKhai></TKhaiThue><NNT><mst>" + mst + "</mst></NNT></TTinTKhaiThue></TTinChung>" +
                    "<CTieuTKhaiChinh><ChungTu><DSChungTu><ChungTuKT><soChungTu>CT009</soChungTu></ChungTuKT></DSChungTu></ChungTu></CTieuTKhaiChinh>" +
                    "</HSoKhaiThue></HSoThueDTu>");
                Assert.Equal(new[] { message }, Click("btnNhapXML", file));
                Assert.Equal("", spread.Sheets[0].Cells[11, 3].Text);
            });
        }

        [Fact]
        public void ExportOfTheInvoiceReportIsRefusedByTheEnvironmentTaxForm()
        {
            Run(() =>
            {
                // Both forms open on the dialog's default month.
                FpSpread spread = Open("mnuN_BCTC", "mnuV1", null);
                string file = Path.Combine(root, "BC_NHAN_HD.xml");
                Assert.Equal("", WinDoWorkEvent.WinDoWorkExportXML(spread, file));
                WinSettings.myWinToKhai.Close();
                Open("mnuN_BVMT", "mnuF6", null);
                Assert.Equal(new[] { "Tệp XML không phải tờ khai của mẫu đang mở." }, Click("btnNhapXML", file));
            });
        }

        [Fact]
        public void SheetInfosTakeTheNodeThatHoldsMostOfTheSheetsPaths()
        {
            Run(() =>
            {
                Open("mnuN_TNCN", "mnuF1", null);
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

        private static void Goods(SheetView sheet, int row, string name, int value, string rate)
        {
            sheet.Cells[row, 2].Text = name;
            sheet.Cells[row, 3].Value = value;
            sheet.Cells[row, 8].Text = rate;
        }

        /// <summary>Month 11 of 2021 picked in the period dialog, with the appendix ticked or not.</summary>
        private static Action<Control> Period(bool appendix)
        {
            return dialog =>
            {
                ((MaskedTextBox)dialog.Controls.Find("mskMonth", true)[0]).Text = "11";
                ((MaskedTextBox)dialog.Controls.Find("mskYear", true)[0]).Text = "2021";
                ((FpSpread)dialog.Controls.Find("axfpsPhuLuc", true)[0]).Sheets[0].Cells[0, 0].Value = appendix;
            };
        }

        /// <summary>The declaration's own part of an exported file, its appendices included (not the date of the export).</summary>
        private static string Declaration(string file)
        {
            XElement declaration = XDocument.Load(file).Descendants().First(e => e.Name.LocalName == "HSoKhaiThue");
            return string.Concat(declaration.Elements().Where(e => e.Name.LocalName != "TTinChung"));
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

        /// <summary>A form opened as the menu and the period dialog open it.</summary>
        private static FpSpread Open(string group, string menu, Action<Control> period)
        {
            frmHTKKSystems main = WinSettings.myHTKKSystems;
            ToolStripMenuItem items = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == group);
            items.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Name == menu).PerformClick();
            if (period != null) period(main);
            ((Button)main.Controls.Find("btnDongY", true)[0]).PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }

        /// <summary>
        /// Clicks a button of the toolbar, picks the file in a file dialog it opens; returns the
        /// texts of the messages shown (each closed).
        /// </summary>
        private static List<string> Click(string button, string file)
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
                                form.BeginInvoke(open.PerformClick);
                            }
                        }
                    };
                    timer.Start();
                    ((Button)WinSettings.myWinToKhai.Controls.Find(button, true)[0]).PerformClick();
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
