using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Excel;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using Xunit;

namespace HTKK.Tests
{
    // Loading a list ("Tải bảng kê") from an Excel file into the table of the shipped PIT voucher
    // list (menu F1, class PersonalIncomeTaxDeductionSheet). It changes the working folder, so it
    // shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class LoadListTests : IDisposable
    {
        private readonly string cwd = Environment.CurrentDirectory;
        private readonly string root;
        private readonly FpSpread spread;

        // 0-based columns of the table (D voucher, I tax withheld, U tax) and its rows: the first
        // data row 12 and, under the table's empty row, the totals (14) and the total in words (15).
        private const int ColD = 3, ColI = 8, ColU = 20, Row = 11;

        private static readonly string[][] Vouchers =
        {
            new[] { "AA/24E0000001", "1500000", "557", "1001", "01", "1500000", "" },
            new[] { "AA/24E0000002", "2000000", "557", "1001", "01", "2000000", "" },
            new[] { "AA/24E0000003", "500000", "557", "1001", "01", "500000", "" },
        };

        public LoadListTests()
        {
            // An install with the shipped data and one taxpayer; the list form opened as the menu
            // and the period dialog open it.
            root = TestInstall.Make("htkk_loadlist", "0101234567");
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            ToolStripMenuItem group = main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "mnuN_TNCN");
            group.DropDownItems.Find("mnuF1", false)[0].PerformClick();
            Application.DoEvents();
            ((Button)main.Controls.Find("btnDongY", true)[0]).PerformClick();
            spread = (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }

        public void Dispose()
        {
            WinSettings.myHTKKSystems.Dispose();
            Environment.CurrentDirectory = cwd;
        }

        [Fact]
        public void ListOfThreeVouchersFillsTheTableAndTheTotalsFollow()
        {
            string file = List("list.xlsx", Vouchers);

            Assert.Empty(Load(file, false));

            SheetView sheet = spread.Sheets[0];
            Assert.Equal(new[] { "AA/24E0000001", "AA/24E0000002", "AA/24E0000003", "" },
                Enumerable.Range(Row, 4).Select(r => sheet.Cells[r, ColD].Text));
            Assert.Equal(3, WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count);
            Assert.Equal(4000000.0, Convert.ToDouble(sheet.Cells[Row + 4, ColI].Value));
            Assert.Equal(4000000.0, Convert.ToDouble(sheet.Cells[Row + 4, ColU].Value));
            Assert.Equal("Bốn triệu đồng", sheet.Cells[Row + 5, ColD].Text);
        }

        [Fact]
        public void ListWhoseAmountsDoNotReadAsWholeNumbersIsRefusedWithTheCellNamed()
        {
            Assert.Empty(Load(List("list.xlsx", Vouchers), false));
            string[][] vouchers = Vouchers.Select(v => (string[])v.Clone()).ToArray();
            vouchers[1][1] = "2.000.000";

            Assert.Equal(new[] { "Dữ liệu bảng kê không đúng định dạng tại cell C6" }, Load(List("bad.xlsx", vouchers), false));

            // The rows there stay, and the totals still follow them.
            SheetView sheet = spread.Sheets[0];
            Assert.Equal(3, WinSettings.ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count);
            Assert.Equal("AA/24E0000003", sheet.Cells[Row + 2, ColD].Text);
            sheet.Cells[Row, ColU].Value = 1000000;
            Assert.Equal(3500000.0, Convert.ToDouble(sheet.Cells[Row + 4, ColU].Value));
        }

        [Fact]
        public void XlsListIsReadAndAppendedAfterTheRowsThere()
        {
            Assert.Empty(Load(List("list.xlsx", Vouchers), false));
            string file = List("more.xls", new[] { new[] { "AA/24E0000004", "250000", "557", "1001", "01", "250000", "" } });

            Assert.Empty(Load(file, true));

            SheetView sheet = spread.Sheets[0];
            Assert.Equal(new[] { "AA/24E0000001", "AA/24E0000002", "AA/24E0000003", "AA/24E0000004" },
                Enumerable.Range(Row, 4).Select(r => sheet.Cells[r, ColD].Text));
            Assert.Equal(4250000.0, Convert.ToDouble(sheet.Cells[Row + 5, ColU].Value));
        }

        private string List(string name, string[][] rows)
        {
            // Laid out as the list template: a heading on row 3, the vouchers from row 5 in B..H.
            FpSpread list = new FpSpread();
            list.Sheets.Count = 1;
            SheetView sheet = list.Sheets[0];
            sheet.Cells[2, 1].Value = "Số chứng từ khấu trừ";
            for (int r = 0; r < rows.Length; r++)
            {
                sheet.Cells[4 + r, 0].Value = r + 1;
                for (int c = 0; c < rows[r].Length; c++)
                {
                    double number;
                    sheet.Cells[4 + r, 1 + c].Value = (c == 1 || c == 5) && double.TryParse(rows[r][c], out number) ? number : rows[r][c];
                }
            }
            string path = Path.Combine(root, name);
            list.SaveExcel(path, ExcelSaveFlags.NoFlagsSet);
            return path;
        }

        /// <summary>
        /// The toolbar's "Tải bảng kê", the file typed in, replace (or append) picked and
        /// "Tải dữ liệu" clicked; returns the texts of the messages shown (each closed).
        /// </summary>
        private List<string> Load(string file, bool append)
        {
            var shown = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (frmMessage box in Application.OpenForms.OfType<frmMessage>().Where(f => f.Visible).ToList())
                    {
                        shown.Add(box.Controls.Find("lblMessage", true)[0].Text);
                        box.Close();
                    }
                };
                timer.Start();
                ((Button)WinSettings.myWinToKhai.Controls.Find("btnTaiBangKe", true)[0]).PerformClick();
                Form open = WinSettings.myWinToKhai.Controls.Find("panelChild", true)[0].Controls.OfType<frmWinHTKKOpenFile>().Single();
                ((TextBox)open.Controls.Find("txtFileNameLoading", true)[0]).Text = file;
                ((RadioButton)open.Controls.Find(append ? "rdThemDuLieu" : "rdThemXoaDuLieuDaCo", true)[0]).Checked = true;
                ((Button)open.Controls.Find("btnTaiDuLieu", true)[0]).PerformClick();
            }
            return shown;
        }
    }
}
