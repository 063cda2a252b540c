using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TAX.HTKK.Utilities.Core
{
    /// <summary>
    /// The place and tax-office lookups the forms fill their drop-downs from, built once from
    /// HTKKDictionaryDiaDanh. Drop-down tables are keyed the way the forms read them: provinces,
    /// nationalities and relations by shown name (value = code), districts, wards and managing
    /// tax offices by code (value = name), provincial tax departments by name (value = code).
    /// A provincial department has the province code followed by "00"; a district office has the
    /// district code. Tables for which no data ships with the program start empty.
    /// </summary>
    public static class HTKKWinDictionaryDiaDanh
    {
        private static readonly HTKKDictionaryDiaDanh diaDanh = new HTKKDictionaryDiaDanh();

        public static Dictionary<string, string> dicTinhTP = diaDanh.dicTinhTP.ToDictionary(kv => kv.Value, kv => kv.Key);
        public static string[] TinhTP = diaDanh.dicTinhTP.Values.ToArray();
        public static Dictionary<string, string> dicQuanHuyen = new Dictionary<string, string>(diaDanh.dicQuanHuyen);
        public static Dictionary<string, string> dicPhuongXa = new Dictionary<string, string>(diaDanh.dicPhuongXa);
        public static Dictionary<string, string[]> dicQuanHuyenByTinhTP = ByParent(diaDanh.dicQuanHuyenByTinhTP, diaDanh.dicQuanHuyen);
        public static Dictionary<string, string[]> dicPhuongXaByQuanHuyen = ByParent(diaDanh.dicPhuongXaByQuanHuyen, diaDanh.dicPhuongXa);

        public static Dictionary<string, string> QuocTich = diaDanh.dicQuocTich.ToDictionary(kv => kv.Value, kv => kv.Key);
        public static Dictionary<string, string> QuanHe = diaDanh.dicQuanHe.ToDictionary(kv => kv.Value, kv => kv.Key);
        public static Dictionary<string, string> QuocGia = new Dictionary<string, string>(diaDanh.dicQuocTich);
        public static Dictionary<string, string> QuocTichFull = new Dictionary<string, string>(diaDanh.dicQuocTich);
        public static Dictionary<string, string> NoiCap = new Dictionary<string, string>(dicTinhTP);

        public static Dictionary<string, string> CoQuanThueCapCuc = diaDanh.dicTinhTP.Where(kv => kv.Key != "999")
            .ToDictionary(kv => "Cục Thuế " + kv.Value, kv => kv.Key + "00");
        public static Dictionary<string, string> CoQuanThueQuanLy = CreateCoQuanThueQuanLy();

        /// <summary>Old province code to new one (Catalogue_Dia_Ban_Tinh_Map.xml in the catalogue folder, when present).</summary>
        private static readonly Dictionary<string, string> mapTinh = LoadMap("Catalogue_Dia_Ban_Tinh_Map.xml");
        public static Dictionary<string, string> dicTinhTPMoi = mapTinh.Count == 0 ? new Dictionary<string, string>(dicTinhTP)
            : dicTinhTP.Where(kv => mapTinh.ContainsValue(kv.Value)).ToDictionary(kv => kv.Key, kv => kv.Value);
        /// <summary>Wards of the new map (Catalogue_DBHC_Dia_Ban.xml) and each ward's tax offices (Catalogue_CQT_Dia_Ban.xml), when present.</summary>
        public static List<DiaBanXa> _diaBanXa = LoadList("Catalogue_DBHC_Dia_Ban.xml", item => new DiaBanXa
        {
            MaXa = (string)item.Attribute("MaXa"), TenXa = (string)item.Attribute("TenXa"),
            MaTinh = (string)item.Attribute("MaTinh"), ParentCode = (string)item.Attribute("ParentCode")
        });
        public static List<CQTDiaBan> _cqtDiaBan = LoadList("Catalogue_CQT_Dia_Ban.xml", item =>
        {
            string[] value = ((string)item.Attribute("Value")).Split(new[] { "###" }, System.StringSplitOptions.None);
            return new CQTDiaBan { MaXa = value[0], MaCQT = value[1], TenCQT = value[2], MoTa = (string)item.Attribute("MoTa") };
        });

        public static Dictionary<string, string> dicMaTieuMuc = new Dictionary<string, string>();
        public static Dictionary<string, string> dicThueTinh = new Dictionary<string, string>();
        public static List<CoQuanThu> coQuanThus = new List<CoQuanThu>();
        public static List<ThueTinh> thueTinhs = new List<ThueTinh>();
        public static Dictionary<string, string> LoaiHoanThue = new Dictionary<string, string>();
        public static Dictionary<string, string> LyDoHoanThue = new Dictionary<string, string>();
        public static Dictionary<string, string> KyPhatSinhHoanThue = new Dictionary<string, string>();
        public static Dictionary<string, string> KhoanNopNSSHoanThue = new Dictionary<string, string>();
        public static Dictionary<string, string> GioiTinh = new Dictionary<string, string>();
        public static Dictionary<string, string> LoaiGiayToTuyThan = new Dictionary<string, string>();
        public static Dictionary<string, string> LinhVucHD = new Dictionary<string, string>();
        public static Dictionary<string, string> LyDoGiaHan = new Dictionary<string, string>();
        public static Dictionary<string, string> QuocTichLangGieng = new Dictionary<string, string>();
        public static Dictionary<string, string> DMNganhNgheCoDoanhThuCaoNhat = new Dictionary<string, string>();

        /// <summary>A collection office of the Hanoi/Khanh Hoa fee forms, under its province tax id.</summary>
        public class CoQuanThu
        {
            public string Ma { get; set; }
            public string Ten { get; set; }
            public string MaCQT { get; set; }
            public string ThueTinhId { get; set; }
        }

        public class ThueTinh
        {
            public string ThueTinhId { get; set; }
            public string Ten { get; set; }
        }

        /// <summary>Names of the children of each parent code, plus "ALL" for every child.</summary>
        private static Dictionary<string, string[]> ByParent(Dictionary<string, string> childCodes, Dictionary<string, string> names)
        {
            Dictionary<string, string[]> result = childCodes.ToDictionary(kv => kv.Key,
                kv => kv.Value.Split(new[] { "###" }, System.StringSplitOptions.RemoveEmptyEntries).Select(ma => names[ma]).ToArray());
            result.Add("ALL", names.Values.ToArray());
            return result;
        }

        /// <summary>The provincial departments, then each district's office.</summary>
        private static Dictionary<string, string> CreateCoQuanThueQuanLy()
        {
            Dictionary<string, string> result = CoQuanThueCapCuc.ToDictionary(kv => kv.Value, kv => kv.Key);
            foreach (KeyValuePair<string, string> kv in diaDanh.dicQuanHuyen.Where(kv => kv.Key != "99999"))
                result.Add(kv.Key, "Chi cục Thuế " + kv.Value);
            return result;
        }

        private static Dictionary<string, string> LoadMap(string fileName)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            string path = Path.Combine(HTKKConfig.INTERFACE_INI, fileName);
            if (!File.Exists(path)) return map;
            foreach (XElement item in XDocument.Load(path).Descendants("Item"))
                map[(string)item.Attribute("MaCu")] = (string)item.Attribute("MaMoi");
            return map;
        }

        private static List<T> LoadList<T>(string fileName, System.Func<XElement, T> read)
        {
            string path = Path.Combine(HTKKConfig.INTERFACE_INI, fileName);
            return File.Exists(path) ? XDocument.Load(path).Root.Elements().Select(read).ToList() : new List<T>();
        }

        /// <summary>Name of a provincial department; outside the taxpayer header the new offices are searched too.</summary>
        public static string GetTenCoQuanThueCapCuc(string maCQT, bool isHeader)
        {
            string ten = CoQuanThueCapCuc.FirstOrDefault(kv => kv.Value == maCQT).Key;
            if (string.IsNullOrEmpty(ten) && !isHeader) ten = getTenCqtMoiByMaCqt(maCQT);
            return ten ?? "";
        }

        public static string GetTenCoQuanThueQuanLy(string maCQT)
        {
            string ten;
            return maCQT != null && CoQuanThueQuanLy.TryGetValue(maCQT, out ten) ? ten : "";
        }

        /// <summary>The offices (code, name) under a provincial department: itself and its district offices.</summary>
        public static Dictionary<string, string> getCoQuanThueQuanLybyMaCoQuanThueCapCuc(string maCQTCapCuc)
        {
            string maTinh = (maCQTCapCuc ?? "").Length >= 3 ? maCQTCapCuc.Substring(0, 3) : "###";
            return CoQuanThueQuanLy.Where(kv => kv.Key.StartsWith(maTinh)).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public static string getMaCoQuanThueQuanLy(string maCQTCapCuc, string tenCQT)
        {
            return getCoQuanThueQuanLybyMaCoQuanThueCapCuc(maCQTCapCuc).FirstOrDefault(kv => kv.Value == tenCQT).Key ?? "";
        }

        /// <summary>The provinces (code, name) for a nationality: Vietnam's ("01") or, for a foreigner, "Khác".</summary>
        public static Dictionary<string, string> getTinhTP(string maQuocTich)
        {
            return diaDanh.dicTinhTP.Where(kv => (kv.Key == "999") != (maQuocTich == "01")).ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public static string getMaQuanHuyen(string tenQuanHuyen, string maTinh)
        {
            return dicQuanHuyen.FirstOrDefault(kv => kv.Value == tenQuanHuyen && kv.Key.StartsWith(maTinh ?? "")).Key ?? "";
        }

        /// <summary>Ward names of the named district of a province.</summary>
        public static string[] getPhuongXa(string maTinh, string tenQuanHuyen)
        {
            string[] names;
            return dicPhuongXaByQuanHuyen.TryGetValue(getMaQuanHuyen(tenQuanHuyen, maTinh), out names) ? names : new string[0];
        }

        public static string getMaPhuongXa(string tenPhuongXa, string maQuanHuyen)
        {
            return dicPhuongXa.FirstOrDefault(kv => kv.Value == tenPhuongXa && kv.Key.StartsWith(maQuanHuyen ?? "")).Key ?? "";
        }

        public static string GetMaTinhMoiByMaTinhCu(string maTinhCu)
        {
            string maMoi;
            return mapTinh.TryGetValue(maTinhCu, out maMoi) ? maMoi : maTinhCu;
        }

        /// <summary>Wards (code, name) of a province of the new map.</summary>
        public static Dictionary<string, string> getDanhMucPhuongXaMoi(string maTinh)
        {
            return _diaBanXa.Where(x => x.MaTinh == maTinh).GroupBy(x => x.MaXa).ToDictionary(g => g.Key, g => g.First().TenXa);
        }

        public static string getMaPhuongXaMoi(string tenXa, string maTinh)
        {
            DiaBanXa xa = _diaBanXa.Find(x => x.TenXa == tenXa && x.MaTinh == maTinh);
            return xa == null ? "" : xa.MaXa;
        }

        public static string getMaCqtMoiByTenCqt(string tenCQT)
        {
            CQTDiaBan cqt = _cqtDiaBan.Find(x => x.TenCQT == tenCQT);
            return cqt == null ? "" : cqt.MaCQT;
        }

        public static string getTenCqtMoiByMaCqt(string maCQT)
        {
            CQTDiaBan cqt = _cqtDiaBan.Find(x => x.MaCQT == maCQT);
            return cqt == null ? "" : cqt.TenCQT;
        }

        /// <summary>The wards (code, name) of the tax office's province that the office serves.</summary>
        public static Dictionary<string, string> GetDictDiaBanXaByMaCQT(string maCQT, List<DiaBanXa> diaBanXa, List<CQTDiaBan> cqtDiaBan)
        {
            HashSet<string> maXas = new HashSet<string>(cqtDiaBan.Where(c => c.MaCQT == maCQT).Select(c => c.MaXa));
            string maTinh = maCQT.Substring(0, 3);
            return diaBanXa.Where(x => x.MaTinh == maTinh && maXas.Contains(x.MaXa)).GroupBy(x => x.MaXa)
                .ToDictionary(g => g.Key, g => g.First().TenXa);
        }
    }
}
