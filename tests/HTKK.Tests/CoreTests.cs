using System.Collections.Generic;
using System.IO;
using HTKKDanhmuc;
using TAX.HTKK.Utilities.Core;
using Xunit;

namespace HTKK.Tests
{
    public class CoreTests
    {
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
