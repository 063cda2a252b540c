using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using Xunit;

namespace HTKK.Tests
{
    // The check of a declaration (toolbar "Kiểm tra"), on the shipped taxpayer form (menu 100_1,
    // rules of GeneralInfo). It changes the working folder, so it shares its collection.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class CheckTests
    {
        // 0-based rows of the always required cells of column C: name, address, province, signer,
        // fiscal year start, tax offices.
        private static readonly int[] Required = { 3, 5, 9, 15, 29, 33, 35 };
        private const int ColC = 2;

        [Fact]
        public void EmptyRequiredCellIsMarkedAndFillingItClearsTheMark()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                FpSpread spread = OpenTaxpayerForm("htkk_check_job");
                SheetView sheet = spread.Sheets[0];
                foreach (int row in Required.Skip(1)) sheet.Cells[row, ColC].Text = "x";

                Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, ClickCheck());
                Assert.Equal(Color.Pink, sheet.Cells[3, ColC].BackColor);
                Assert.Equal("Chưa nhập tên người nộp thuế.", sheet.Cells[3, ColC].Note);
                Assert.Equal(Color.Pink, spread.TabStrip[0].BackColor);

                sheet.Cells[3, ColC].Text = "Công ty A";
                Assert.Equal(new[] { "Kiểm tra xong: tờ khai không có lỗi." }, ClickCheck());
                Assert.Equal(Color.White, sheet.Cells[3, ColC].BackColor);
                Assert.Equal("", sheet.Cells[3, ColC].Note);
                Assert.Equal(Color.White, spread.TabStrip[0].BackColor);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void WarningShowsYellowAndAnErrorOutranksIt()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                FpSpread spread = OpenTaxpayerForm("htkk_check_levels");
                SheetView sheet = spread.Sheets[0];
                foreach (int row in Required) sheet.Cells[row, ColC].Text = "x";
                // A tax agent whose tax code is the taxpayer's own: a warning.
                sheet.Cells[1, 19].Text = "0100109106";
                sheet.Cells[42, ColC].Value = true;
                foreach (int row in new[] { 46, 48, 52, 58, 66, 70, 72 }) sheet.Cells[row, ColC].Text = "x";
                sheet.Cells[68, ColC].Text = "01/02/2024";
                sheet.Cells[44, ColC].Text = "0100109106";

                Assert.Equal(new[] { "Tờ khai không có lỗi nhưng có cảnh báo: các ô màu vàng. Đưa chuột vào ô để xem cảnh báo." }, ClickCheck());
                Assert.Equal(Color.LemonChiffon, sheet.Cells[44, ColC].BackColor);
                Assert.Equal(Color.Yellow, spread.TabStrip[0].BackColor);

                sheet.Cells[3, ColC].Text = "";
                Assert.Equal(new[] { "Tờ khai còn lỗi: các ô và trang màu hồng. Đưa chuột vào ô để xem lỗi, sửa rồi kiểm tra lại." }, ClickCheck());
                Assert.Equal(Color.Pink, spread.TabStrip[0].BackColor);
                Assert.Equal(Color.LemonChiffon, sheet.Cells[44, ColC].BackColor);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void WarningNeverHidesAnErrorAndRemoveValidateClearsTheMark()
        {
            FpSpread spread = new FpSpread();
            spread.Sheets.Count = 1;
            SheetView sheet = spread.Sheets[0];

            HTKKFile.SetNodeBackGroundPink(sheet, 2, 3, "Lỗi");
            HTKKFile.SetNodeBackGroundYellow(sheet, 2, 3, "Cảnh báo");
            Assert.Equal(Color.Pink, sheet.Cells[2, 3].BackColor);
            Assert.Equal("Lỗi", sheet.Cells[2, 3].Note);

            HTKKFile.RemoveValidate(sheet, 2, 3);
            Assert.Equal(Color.White, sheet.Cells[2, 3].BackColor);
            Assert.Equal("", sheet.Cells[2, 3].Note);
        }

        /// <summary>
        /// An install in a temp folder with the shipped data, the program set up as Main does, and
        /// the taxpayer form opened as the menu and the period dialog open it. Returns the spread
        /// of the declaration window.
        /// </summary>
        private static FpSpread OpenTaxpayerForm(string name)
        {
            TestInstall.Make(name);
            frmHTKKSystems main = new frmHTKKSystems();
            main.Show();
            main.Controls.OfType<MenuStrip>().First().Items.Find("mnu100_1", true)[0].PerformClick();
            ((Button)main.Controls.Find("btnDongY", true)[0]).PerformClick();
            return (FpSpread)WinSettings.myWinToKhai.Controls.Find("winFpSpread", true)[0];
        }

        /// <summary>Clicks the toolbar's check; returns the texts of the messages it shows (each closed).</summary>
        private static List<string> ClickCheck()
        {
            var shown = new List<string>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        Control[] label = form.Controls.Find("lblMessage", true);
                        if (!form.Visible || label.Length == 0) continue;
                        shown.Add(label[0].Text);
                        form.Close();
                    }
                };
                timer.Start();
                ((Button)WinSettings.myWinToKhai.Controls.Find("btnKiemTra", true)[0]).PerformClick();
            }
            return shown;
        }
    }
}
