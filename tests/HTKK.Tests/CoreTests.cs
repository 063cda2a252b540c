using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HTKKDanhmuc;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using Xunit;

namespace HTKK.Tests
{
    // Tests that change the working folder share this collection, so they never run at once.
    [Collection("WorkingFolder")]
    [CloseForms]
    public class CoreTests
    {
        [Fact]
        public void PeriodDialogDatesAndNumbersAreReadAndFormatted()
        {
            // A dd/MM/yyyy mask left half-typed, as the period dialog reads it on leaving the box.
            bool isDate;
            DateTime tuNgay = HTKKFormater.ConvertToDateTime("1 /3 /2024", out isDate);
            Assert.True(isDate);
            Assert.Equal(new DateTime(2024, 3, 1), tuNgay);
            Assert.Equal("01/03/2024", HTKKFormater.FormatDdmmyyyy("1 /3 /2024"));
            HTKKFormater.ConvertToDateTime("31/02/2024", out isDate);
            Assert.False(isDate);
            Assert.Equal("31/02/2024", HTKKFormater.FormatDdmmyyyy("31/02/2024"));

            // The month box of a "MM/yyyy" period gets "01/" in front before the checks.
            Assert.Equal("01/07/2023", HTKKFormater.FormatDdmmyyyy("01/" + "7/2023"));
            Assert.True(HTKKFormater.IsYear("2024"));
            Assert.False(HTKKFormater.IsYear("202"));
            Assert.True(HTKKFormater.IsMonth("07"));
            Assert.False(HTKKFormater.IsMonth("13"));
            DateTime ngay;
            Assert.True(HTKKFormater.IsDateTime("29/02/2024", "dd/MM/yyyy", out ngay));
            Assert.False(HTKKFormater.IsDateTime("29/02/2023", "dd/MM/yyyy", out ngay));

            // Period keys of data file names, as the look-up of saved declarations reads them.
            Assert.Equal("15/03/2020", HTKKFormater.FormatStringToDate("15032020"));
            Assert.Equal(20200201, HTKKFormater.FormatStringToDateNumberBegin("022020"));
            Assert.Equal(20200229, HTKKFormater.FormatStringToDateNumberEnd("022020"));
            Assert.Equal(27, HTKKFormater.GetColunmIndexByColumName("AB"));

            // A quarter of a fiscal year that starts on 15/04 ends the day before the next one.
            Assert.Equal(new DateTime(2025, 7, 14), ConvertHelpers.GetNgayCuoiQuy(1, 2025, 15, 4));
            Assert.Equal(new DateTime(2026, 4, 14), ConvertHelpers.GetNgayCuoiQuy(4, 2025, 15, 4));

            // A cell's double that prints in exponent form ("1E-05") is read as a number.
            Assert.Equal(0.00001m, ConvertHelpers.ToNumber(0.00001, "."));
            // Text with a dot point on a machine whose culture groups with dots.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("vi-VN");
            try { Assert.Equal(1234.5m, ConvertHelpers.ToNumber("1234.5", ".")); }
            finally { CultureInfo.CurrentCulture = culture; }

            // Text that is no number, or null, gives the caller's default or counts as empty.
            Assert.Equal(1, ConvertHelpers.ConvertToInt("x", 1));
            Assert.True(ConvertHelpers.ToBoolOrDefault("x", true));
            Assert.True(ConvertHelpers.IsNullOrEmpty(null));
        }

        [Fact]
        public void MessageBoxShowsTheTextOfItsIdFromTheMessageFile()
        {
            // Message.xml is read from ../Project/ of the working folder, as in the install.
            string root = Path.Combine(Path.GetTempPath(), "htkk_core_msg");
            Directory.CreateDirectory(Path.Combine(root, "Project"));
            File.WriteAllText(Path.Combine(root, "Project", "Message.xml"),
                "<Root><Infor ID=\"0433\" Msg=\"Ghi dữ liệu thành công\"/><Infor ID=\"0482\" Msg=\"Bạn có muốn tiếp tục?\"/></Root>");
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.Combine(root, "Project");
            try
            {
                frmMessage info = new frmMessage("0433", "3", "", "Thông báo");
                frmMessage ask = new frmMessage("0482", "2", "", "Thông báo");

                Assert.Equal("Thông báo", info.Text);
                Assert.Equal("Ghi dữ liệu thành công", info.Controls.Find("lblMessage", true)[0].Text);
                Assert.Equal("Bạn có muốn tiếp tục?", ask.Controls.Find("lblMessage", true)[0].Text);
                Assert.Equal(new[] { "Đồng ý" }, Buttons(info));
                Assert.Equal(new[] { "Có", "Không" }, Buttons(ask).OrderBy(t => t));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        private static IEnumerable<string> Buttons(Control form)
        {
            return form.Controls.Cast<Control>().SelectMany(c => c is Button ? new[] { c.Text } : Buttons(c)).ToList();
        }

        [Fact]
        public void CatalogueFileIsReadIntoCatalogItemsAndItsConfig()
        {
            string dir = Path.Combine(Path.GetTempPath(), "htkk_core_dm");
            Directory.CreateDirectory(dir);
            string pathDataDm = Path.Combine(dir, "Catalogue_PHLPNG.xml");
            string pathSaveInt = Path.Combine(dir, "Catalogue_PHLPNG_CF.xml");
            File.WriteAllText(pathDataDm,
                "<danhmuc><type>PHLP</type><items>" +
                "<item id=\"1\"><ma>0101</ma><ten>Lệ phí trước bạ</ten><thuesuat>2</thuesuat><isCqt>true</isCqt></item>" +
                "<item id=\"2\"><ma>0102</ma><macha>0101</macha><ten>Nhà, đất</ten></item>" +
                "</items></danhmuc>");
            File.WriteAllText(pathSaveInt,
                "<dmconfig version=\"1\"><dmcfs><dmcf type=\"PHLP\"><active>1</active>" +
                "<cells><cell col=\"C\" field=\"ten\" ctltype=\"0\"/></cells></dmcf></dmcfs></dmconfig>");

            // As the forms read a catalogue: the config, then the data, through Serializer.
            HTKKSerializer.Serializer sz = new HTKKSerializer.Serializer();
            dmconfig dmcfg = sz.Deserialize<dmconfig>(File.ReadAllText(pathSaveInt));
            danhmuc dm = sz.Deserialize<danhmuc>(File.ReadAllText(pathDataDm));

            List<CatalogItem> rows = dm.items;
            Assert.Equal(2, rows.Count);
            Assert.Equal("1", rows[0].id);
            Assert.Equal("Lệ phí trước bạ", rows[0].ten);
            Assert.True(rows[0].isCqt);
            Assert.Equal("0101", rows[1].macha);
            CatalogConfigEntry entry = dmcfg.dmcfs.Find(e => e.type == dm.type);
            Assert.Equal("1", entry.active);
            Assert.Equal("ten", entry.cells[0].field);

            CatalogItem copy = HTKKSerializer.Serializer.DeepCopy(rows[1]);
            copy.ten = "changed";
            Assert.Equal("Nhà, đất", rows[1].ten);
        }

        [Fact]
        public void TaxOfficesAreFoundByProvince()
        {
            // As the declaration window does: the province name picked gives its code, the
            // provincial department's name its code, and that code the offices under it.
            string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP["Hà Nội"];
            string tenCuc = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(maTinh + "00", false);
            string maCuc = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc[tenCuc];
            Dictionary<string, string> offices = HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCuc);

            Assert.Equal("101", maTinh);
            Assert.Equal("Cục Thuế Hà Nội", tenCuc);
            Assert.Equal("Chi cục Thuế Quận Ba Đình", offices["10101"]);
            Assert.DoesNotContain("10301", offices.Keys);
            Assert.Equal("10103", HTKKWinDictionaryDiaDanh.getMaCoQuanThueQuanLy(maCuc, "Chi cục Thuế Quận Tây Hồ"));
            Assert.Equal("Quận Tây Hồ", HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[maTinh][1]);
        }
    }
}
