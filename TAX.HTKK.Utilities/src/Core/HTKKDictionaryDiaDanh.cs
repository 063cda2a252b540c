/*
 * Builds in-memory code-to-name lookup tables, such as nationality, relationship and
 * province/city, each filled once by the constructor. Province codes are three characters and
 * serve as key prefixes when getQuanHuyen filters dicQuanHuyen, and getPhuongXa filters
 * dicPhuongXa by a five-character key prefix in the same way. The dictionaries are public fields,
 * so callers read them directly and can also change them after construction.
 */
using System;
using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Core
{
    public partial class HTKKDictionaryDiaDanh
    {
        public Dictionary<string, string> dicQuocTich = new Dictionary<string, string>();
        public Dictionary<string, string> dicQuanHe = new Dictionary<string, string>();
        public Dictionary<string, string> dicTinhTP = new Dictionary<string, string>();
        public Dictionary<string, string> dicQuanHuyen = new Dictionary<string, string>();
        public Dictionary<string, string> dicQuanHuyenByTinhTP = new Dictionary<string, string>();
        public Dictionary<string, string> dicPhuongXaByQuanHuyen = new Dictionary<string, string>();
        public Dictionary<string, string> dicPhuongXa = new Dictionary<string, string>();
        /// <summary>
        /// Each Create step uses Dictionary.Add, which throws on a duplicate key, so each table
        /// must be filled only once per instance, as this constructor does.
        /// </summary>
        public HTKKDictionaryDiaDanh()
        {
            CreateQuanHe();
            CreateQuocTich();
            CreateTinhTP();
            CreateQuanHuyen();
            CreateQuanHuyenByTinhTP();
            CreatePhuongXaByQuanHuyen();
            CreatePhuongXa();
        }
        /// <summary>
        /// Scans every entry of dicQuanHuyen and copies those whose key starts with the given
        /// three-character province code into a new dictionary, so the caller can change the result
        /// without touching dicQuanHuyen. For example, "101" (Hà Nội in dicTinhTP) selects any key
        /// beginning with "101". A null or unmatched code yields an empty dictionary.
        /// </summary>
        public Dictionary<string, string> getQuanHuyen(string keyTinhTP)
        {
            Dictionary<string, string> returnDictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in dicQuanHuyen)
            {
                // Substring(0, 3) throws ArgumentOutOfRangeException if any key in dicQuanHuyen is
                // shorter than three characters. Equals is an ordinal, case-sensitive comparison,
                // so a code longer than three characters never matches.
                if (kv.Key.Substring(0, 3).Equals(keyTinhTP))
                    returnDictionary.Add(kv.Key, kv.Value);
            }
            return returnDictionary;
        }
        /// <summary>
        /// Works like getQuanHuyen but on dicPhuongXa, keeping entries whose first five key
        /// characters equal KeyQuanHuyen. A null or unmatched key returns an empty dictionary.
        /// </summary>
        public Dictionary<string, string> getPhuongXa(string KeyQuanHuyen)
        {
            Dictionary<string, string> returnDictionary = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in dicPhuongXa)
            {
                // Any dicPhuongXa key shorter than five characters makes Substring throw, which
                // aborts the whole lookup.
                if (kv.Key.Substring(0, 5).Equals(KeyQuanHuyen))
                    returnDictionary.Add(kv.Key, kv.Value);
            }
            return returnDictionary;
        }
        /// <summary>
        /// Two-digit codes, with "02" as the catch-all for any nationality other than "01".
        /// </summary>
        private void CreateQuocTich()
        {
            dicQuocTich.Add("01", "Việt Nam");
            dicQuocTich.Add("02", "Khác");
        }
        /// <summary>
        /// "04" is the catch-all for any relationship not covered by "01" to "03".
        /// </summary>
        private void CreateQuanHe()
        {
            dicQuanHe.Add("01", "Con");
            dicQuanHe.Add("02", "Vợ/chồng");
            dicQuanHe.Add("03", "Cha/mẹ");
            dicQuanHe.Add("04", "Khác");
        }

        /// <summary>
        /// Keys are the three-digit province/city codes that getQuanHuyen compares with the start
        /// of each dicQuanHuyen key. Entries are added in alphabetical order of name, not code
        /// order.
        /// </summary>
        private void CreateTinhTP()
        {
            dicTinhTP.Add("805", "An Giang");
            dicTinhTP.Add("717", "Bà Rịa - Vũng Tàu");
            dicTinhTP.Add("207", "Bắc Cạn");
            dicTinhTP.Add("221", "Bắc Giang");
            dicTinhTP.Add("821", "Bạc Liêu");
            dicTinhTP.Add("223", "Bắc Ninh");
            dicTinhTP.Add("811", "Bến Tre");
            dicTinhTP.Add("507", "Bình Định");
            dicTinhTP.Add("711", "Bình Dương");
            dicTinhTP.Add("707", "Bình Phước");
            dicTinhTP.Add("715", "Bình Thuận");
            dicTinhTP.Add("823", "Cà Mau");
            dicTinhTP.Add("815", "Cần Thơ");
            dicTinhTP.Add("203", "Cao Bằng");
            dicTinhTP.Add("501", "Đà Nẵng");
            dicTinhTP.Add("605", "Đắc Lắc");
            dicTinhTP.Add("606", "Đắk Nông");
            dicTinhTP.Add("301", "Điện Biên");
            dicTinhTP.Add("713", "Đồng Nai");
            dicTinhTP.Add("803", "Đồng Tháp");
            dicTinhTP.Add("603", "Gia Lai");
            dicTinhTP.Add("201", "Hà Giang");
            dicTinhTP.Add("111", "Hà Nam");
            dicTinhTP.Add("101", "Hà Nội");
            dicTinhTP.Add("405", "Hà Tĩnh");
            dicTinhTP.Add("107", "Hải Dương");
            dicTinhTP.Add("103", "Hải Phòng");
            dicTinhTP.Add("816", "Hậu Giang");
            dicTinhTP.Add("305", "Hòa Bình");
            dicTinhTP.Add("109", "Hưng Yên");
            dicTinhTP.Add("511", "Khánh Hòa");
            dicTinhTP.Add("813", "Kiên Giang");
            dicTinhTP.Add("601", "Kon Tum");
            dicTinhTP.Add("302", "Lai Châu");
            dicTinhTP.Add("703", "Lâm Đồng");
            dicTinhTP.Add("209", "Lạng Sơn");
            dicTinhTP.Add("205", "Lào Cai");
            dicTinhTP.Add("801", "Long An");
            dicTinhTP.Add("113", "Nam Định");
            dicTinhTP.Add("403", "Nghệ An");
            dicTinhTP.Add("117", "Ninh Bình");
            dicTinhTP.Add("705", "Ninh Thuận");
            dicTinhTP.Add("217", "Phú Thọ");
            dicTinhTP.Add("509", "Phú Yên");
            dicTinhTP.Add("407", "Quảng Bình");
            dicTinhTP.Add("503", "Quảng Nam");
            dicTinhTP.Add("505", "Quảng Ngãi");
            dicTinhTP.Add("225", "Quảng Ninh");
            dicTinhTP.Add("409", "Quảng Trị");
            dicTinhTP.Add("819", "Sóc Trăng");
            dicTinhTP.Add("303", "Sơn La");
            dicTinhTP.Add("709", "Tây Ninh");
            dicTinhTP.Add("115", "Thái Bình");
            dicTinhTP.Add("215", "Thái Nguyên");
            dicTinhTP.Add("401", "Thanh Hoá");
            dicTinhTP.Add("411", "Thành phố Huế");
            dicTinhTP.Add("807", "Tiền Giang");
            dicTinhTP.Add("701", "TP Hồ Chí Minh");
            dicTinhTP.Add("817", "Trà Vinh");
            dicTinhTP.Add("211", "Tuyên Quang");
            dicTinhTP.Add("809", "Vĩnh Long");
            dicTinhTP.Add("219", "Vĩnh Phúc");
            dicTinhTP.Add("213", "Yên Bái");
            // "999" is the catch-all entry.
            dicTinhTP.Add("999", "Khác");
        }

    }
}
