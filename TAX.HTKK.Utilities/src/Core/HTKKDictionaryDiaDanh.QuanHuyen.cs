/*
 * Fills the dicQuanHuyen collection with a fixed table that maps five-digit string codes to
 * Vietnamese place names, such as Quận, Huyện, Thị xã and Thành phố units, and ends with one
 * catch-all entry. CreateQuanHuyen takes no input, returns nothing and works only through 712 Add
 * calls made in source order, so dicQuanHuyen must already exist when it runs. Entries come in
 * blank-line-separated blocks whose keys share their first three digits. Keys rise strictly from
 * 10101 to 99999, so none repeats, but names do repeat across blocks, so lookups should go from
 * code to name.
 */
namespace TAX.HTKK.Utilities.Core
{
    public partial class HTKKDictionaryDiaDanh
    {
        /// <summary>
        /// Runs straight through with no branches or loops, so the result depends only on the state
        /// of dicQuanHuyen on entry. If that field is null, the first Add throws and nothing is
        /// added. If it is a Dictionary&lt;string,string&gt; that already holds any of these keys,
        /// Add throws ArgumentException at the first clash and leaves earlier entries in place.
        /// Calling this once on an empty collection avoids both cases.
        /// </summary>
        private void CreateQuanHuyen()
        {
            // Keys are digit strings, not numbers: "10101" splits as block "101" and suffix "01".
            // A caller holding an integer code must turn it into exactly this five-character text
            // before looking it up.
            dicQuanHuyen.Add("10101", "Quận Ba Đình");
            dicQuanHuyen.Add("10103", "Quận Tây Hồ");
            dicQuanHuyen.Add("10105", "Quận Hoàn Kiếm");
            dicQuanHuyen.Add("10106", "Quận Long Biên");
            dicQuanHuyen.Add("10107", "Quận Hai Bà Trưng");
            // Suffixes here mostly step by two, but 10106 and 10108 sit between odd neighbours, so
            // the key after 10105 is 10106, not 10107. Code that built keys by adding 2 to the
            // previous one would skip entries.
            dicQuanHuyen.Add("10108", "Quận Hoàng Mai");
            dicQuanHuyen.Add("10109", "Quận Đống đa");
            dicQuanHuyen.Add("10111", "Quận Thanh Xuân");
            dicQuanHuyen.Add("10113", "Quận Cầu Giấy");
            dicQuanHuyen.Add("10115", "Huyện Sóc Sơn");
            dicQuanHuyen.Add("10117", "Huyện Đông Anh");
            dicQuanHuyen.Add("10119", "Huyện Gia Lâm");
            dicQuanHuyen.Add("10121", "Huyện Từ Liêm");
            dicQuanHuyen.Add("10123", "Huyện Thanh Trì");
            dicQuanHuyen.Add("10125", "Huyện Mê Linh");
            // Each value is plain display text. Nothing in the table links one key to another; any
            // grouping is carried only by the shared "101" prefix.
            dicQuanHuyen.Add("10127", "Quận Hà Đông");
            dicQuanHuyen.Add("10129", "Thị Xã Sơn Tây");
            dicQuanHuyen.Add("10131", "Huyện Phúc Thọ");
            dicQuanHuyen.Add("10133", "Huyện Đan Phượng");
            dicQuanHuyen.Add("10135", "Huyện Thạch Thất");
            dicQuanHuyen.Add("10137", "Huyện Hòai Đức");
            dicQuanHuyen.Add("10139", "Huyện Quốc Oai");
            dicQuanHuyen.Add("10141", "Huyện Thanh Oai");
            dicQuanHuyen.Add("10143", "Huyện Thường Tín");
            dicQuanHuyen.Add("10145", "Huyện Mỹ Đức");
            dicQuanHuyen.Add("10147", "Huyện ứng Hòa");
            dicQuanHuyen.Add("10149", "Huyện Phú Xuyên");
            dicQuanHuyen.Add("10151", "Huyện Ba Vì");
            dicQuanHuyen.Add("10153", "Huyện Chương Mỹ");
            // 10155 and 10157 close the block after 10153, while 10121 keeps its own entry. A
            // match on part of a name such as "Từ Liêm" finds three keys here (10121, 10155,
            // 10157), so only the full key identifies one entry.
            dicQuanHuyen.Add("10155", "Quận Nam Từ Liêm");
            dicQuanHuyen.Add("10157", "Quận Bắc Từ Liêm");

            // Block "103" has 15 entries, 10301 to 10327, with 10304 as its one even suffix. It
            // starts at suffix 01, like every block except "606" and "815".
            dicQuanHuyen.Add("10301", "Quận Hồng Bàng");
            dicQuanHuyen.Add("10303", "Quận Ngô Quyền");
            dicQuanHuyen.Add("10304", "Quận Hải An");
            dicQuanHuyen.Add("10305", "Quận Lê Chân");
            dicQuanHuyen.Add("10307", "Quận Kiến An");
            dicQuanHuyen.Add("10309", "Quận Đồ Sơn");
            dicQuanHuyen.Add("10311", "Huyện Thuỷ Nguyên");
            // The value "Huyện An Lão" is added again under 50703. A reverse lookup from this name
            // cannot tell the two keys apart.
            dicQuanHuyen.Add("10313", "Huyện An Dương");
            dicQuanHuyen.Add("10315", "Huyện An Lão");
            dicQuanHuyen.Add("10317", "Huyện Kiến Thuỵ");
            dicQuanHuyen.Add("10319", "Huyện Tiên Lãng");
            dicQuanHuyen.Add("10321", "Huyện Vĩnh Bảo");
            dicQuanHuyen.Add("10323", "Huyện Cát Hải");
            dicQuanHuyen.Add("10325", "Huyện Bạch Long Vĩ");
            // 10327 comes last even though the Huyện entries before it are a different unit type;
            // order follows the key alone, not the unit word in the value.
            dicQuanHuyen.Add("10327", "Quận Dương Kinh");

            // Block "107" runs 10701 to 10723 in steps of two with no gaps: (23 − 1) / 2 + 1 = 12
            // entries.
            dicQuanHuyen.Add("10701", "Thành phố Hải Dương");
            dicQuanHuyen.Add("10703", "Thị xã Chí Linh");
            dicQuanHuyen.Add("10705", "Huyện Nam Sách");
            dicQuanHuyen.Add("10707", "Huyện Thanh Hà");
            dicQuanHuyen.Add("10709", "Huyện Kinh Môn");
            dicQuanHuyen.Add("10711", "Huyện Kim Thành");
            dicQuanHuyen.Add("10713", "Huyện Gia Lộc");
            dicQuanHuyen.Add("10715", "Huyện Tứ Kỳ");
            dicQuanHuyen.Add("10717", "Huyện Cẩm Giàng");
            dicQuanHuyen.Add("10719", "Huyện Bình Giang");
            dicQuanHuyen.Add("10721", "Huyện Thanh Miện");
            dicQuanHuyen.Add("10723", "Huyện Ninh Giang");


            // Two blank lines come before this block instead of one. Blank lines carry no meaning;
            // the boundary is only the prefix changing from "107" to "109".
            dicQuanHuyen.Add("10901", "Thành phố Hưng yên");
            dicQuanHuyen.Add("10903", "Huyện Mỹ Hào");
            dicQuanHuyen.Add("10905", "Huyện Khoái Châu");
            dicQuanHuyen.Add("10907", "Huyện Ân Thi");
            dicQuanHuyen.Add("10909", "Huyện Kim Động");
            dicQuanHuyen.Add("10911", "Huyện Phù Cừ");
            dicQuanHuyen.Add("10913", "Huyện Tiên Lữ");
            dicQuanHuyen.Add("10915", "Huyện Văn Giang");
            dicQuanHuyen.Add("10917", "Huyện Văn Lâm");
            dicQuanHuyen.Add("10919", "Huyện Yên Mỹ");

            // Block "111" is the smallest in the 1xxxx range, with 6 entries from 11101 to 11111.
            dicQuanHuyen.Add("11101", "Thành phố Phủ Lý");
            dicQuanHuyen.Add("11103", "Huyện Duy Tiên");
            dicQuanHuyen.Add("11105", "Huyện Kim Bảng");
            dicQuanHuyen.Add("11107", "Huyện Lý Nhân");
            dicQuanHuyen.Add("11109", "Huyện Thanh Liêm");
            dicQuanHuyen.Add("11111", "Huyện Bình Lục");

            // Suffix 01 is not tied to a unit type. Here 11301 is a Thành phố, but 30201 is a
            // Huyện, and block "707" puts its Thành phố at 70711.
            dicQuanHuyen.Add("11301", "Thành phố Nam Định");
            dicQuanHuyen.Add("11303", "Huyện Vụ Bản");
            dicQuanHuyen.Add("11305", "Huyện Mỹ Lộc");
            dicQuanHuyen.Add("11307", "Huyện ý Yên");
            dicQuanHuyen.Add("11309", "Huyện Nam Trực");
            dicQuanHuyen.Add("11311", "Huyện Trực Ninh");
            dicQuanHuyen.Add("11313", "Huyện Xuân Trường");
            dicQuanHuyen.Add("11315", "Huyện Giao Thuỷ");
            dicQuanHuyen.Add("11317", "Huyện Nghĩa Hưng");
            dicQuanHuyen.Add("11319", "Huyện Hải Hậu");

            // Block "115" has 8 odd keys, 11501 to 11515. No entry is added for an even key such
            // as 11502.
            dicQuanHuyen.Add("11501", "Thành phố Thái Bình");
            dicQuanHuyen.Add("11503", "Huyện Quỳnh Phụ");
            dicQuanHuyen.Add("11505", "Huyện Hưng Hà");
            dicQuanHuyen.Add("11507", "Huyện Thái Thụy");
            dicQuanHuyen.Add("11509", "Huyện Đông Hưng");
            dicQuanHuyen.Add("11511", "Huyện Vũ Thư");
            dicQuanHuyen.Add("11513", "Huyện Kiến Xương");
            dicQuanHuyen.Add("11515", "Huyện Tiền Hải");

            // Values keep their own capitalisation, for example "Huyện Nho quan" at 11705. An
            // exact, case-sensitive comparison with "Huyện Nho Quan" would not match it.
            dicQuanHuyen.Add("11701", "Thành phố Ninh Bình");
            dicQuanHuyen.Add("11703", "Thị xã Tam Điệp");
            dicQuanHuyen.Add("11705", "Huyện Nho quan");
            dicQuanHuyen.Add("11707", "Huyện Gia Viễn");
            dicQuanHuyen.Add("11709", "Huyện Hoa Lư");
            dicQuanHuyen.Add("11711", "Huyện Yên Mô");
            dicQuanHuyen.Add("11713", "Huyện Yên Khánh");
            dicQuanHuyen.Add("11715", "Huyện Kim Sơn");

            // Keys move from the 1xxxx to the 2xxxx range here. The value uses the short prefix
            // "TP", and others use "TP.", "Tp", "Thành phố" or "Thành Phố", so the unit type
            // should not be parsed from the text.
            dicQuanHuyen.Add("20101", "TP Hà Giang");
            dicQuanHuyen.Add("20103", "Huyện Đồng Văn");
            dicQuanHuyen.Add("20105", "Huyện Mèo Vạc");
            dicQuanHuyen.Add("20107", "Huyện Yên Minh");
            dicQuanHuyen.Add("20109", "Huyện Quản Bạ");
            dicQuanHuyen.Add("20111", "Huyện Bắc Mê");
            dicQuanHuyen.Add("20113", "Huyện Hoàng Su Phì");
            dicQuanHuyen.Add("20115", "Huyện Vị Xuyên");
            dicQuanHuyen.Add("20117", "Huyện Xín Mần");
            // 20118 is inserted between 20117 and 20119, the only even key in this block of 11.
            dicQuanHuyen.Add("20118", "Huyện Quang Bình");
            dicQuanHuyen.Add("20119", "Huyện Bắc Quang");

            // All keys are digit strings of equal length, so ordinal text order and numeric order
            // agree. Sorting the keys as strings gives the same sequence as the Add calls.
            dicQuanHuyen.Add("20301", "Thành phố Cao Bằng");
            dicQuanHuyen.Add("20303", "Huyện Bảo Lạc");
            dicQuanHuyen.Add("20305", "Huyện Hà Quảng");
            dicQuanHuyen.Add("20307", "Huyện Thông Nông");
            dicQuanHuyen.Add("20309", "Huyện Trà Lĩnh");
            dicQuanHuyen.Add("20311", "Huyện Trùng Khánh");
            dicQuanHuyen.Add("20313", "Huyện Nguyên Bình");
            dicQuanHuyen.Add("20315", "Huyện Hòa An");
            dicQuanHuyen.Add("20317", "Huyện Quảng Uyên");
            dicQuanHuyen.Add("20318", "Huyện Phục Hòa");
            dicQuanHuyen.Add("20319", "Huyện Hạ Lang");
            dicQuanHuyen.Add("20321", "Huyện Thạch An");
            // Block "203" has 13 entries. 20318 is its one even key, and 20323 is its last.
            dicQuanHuyen.Add("20323", "Huyện Bảo Lâm");

            // Block "205" skips 20503 and 20517: keys run 20501, 20505 … 20515, 20519, 20521. That
            // leaves 9 of the 11 odd suffixes up to 21.
            dicQuanHuyen.Add("20501", "Thành phố Lào Cai");
            dicQuanHuyen.Add("20505", "Huyện Mường Khương");
            dicQuanHuyen.Add("20507", "Huyện Bát Xát");
            dicQuanHuyen.Add("20509", "Huyện Bắc Hà");
            dicQuanHuyen.Add("20511", "Huyện Bảo Thắng");
            dicQuanHuyen.Add("20513", "Huyện Sa Pa");
            dicQuanHuyen.Add("20515", "Huyện Bảo Yên");
            dicQuanHuyen.Add("20519", "Huyện Văn Bàn");
            dicQuanHuyen.Add("20521", "Huyện Si Ma Cai");

            // 20704 is added between 20703 and 20705, so this block of 8 has one even key.
            dicQuanHuyen.Add("20701", "Thị xã Bắc Cạn");
            dicQuanHuyen.Add("20703", "Huyện Ba Bể");
            dicQuanHuyen.Add("20704", "Huyện Pác Nặm");
            dicQuanHuyen.Add("20705", "Huyện Ngân Sơn");
            dicQuanHuyen.Add("20707", "Huyện Chợ Đồn");
            dicQuanHuyen.Add("20709", "Huyện Na Rì");
            dicQuanHuyen.Add("20711", "Huyện Bạch Thông");
            dicQuanHuyen.Add("20713", "Huyện Chợ mới");

            // 11 entries, 20901 to 20921, odd suffixes only and none missing.
            dicQuanHuyen.Add("20901", "Thành phố Lạng Sơn");
            dicQuanHuyen.Add("20903", "Huyện Tràng Định");
            dicQuanHuyen.Add("20905", "Huyện Văn Lãng");
            dicQuanHuyen.Add("20907", "Huyện Bình Gia");
            dicQuanHuyen.Add("20909", "Huyện Bắc Sơn");
            dicQuanHuyen.Add("20911", "Huyện Văn Quan");
            dicQuanHuyen.Add("20913", "Huyện Cao Lộc");
            dicQuanHuyen.Add("20915", "Huyện Lộc Bình");
            dicQuanHuyen.Add("20917", "Huyện Chi Lăng");
            dicQuanHuyen.Add("20919", "Huyện Đình Lập");
            dicQuanHuyen.Add("20921", "Huyện Hữu Lũng");

            // Block "211" has 7 keys, 21101 to 21113, in steps of two.
            dicQuanHuyen.Add("21101", "Thành Phố Tuyên Quang");
            dicQuanHuyen.Add("21103", "Huyện Na Hang");
            dicQuanHuyen.Add("21105", "Huyện Chiêm Hoá");
            dicQuanHuyen.Add("21107", "Huyện Hàm Yên");
            dicQuanHuyen.Add("21109", "Huyện Yên Sơn");
            dicQuanHuyen.Add("21111", "Huyện Sơn Dương");
            dicQuanHuyen.Add("21113", "Huyện Lâm Bình");

            // 9 entries, 21301 to 21317, with no even keys.
            dicQuanHuyen.Add("21301", "Thành phố Yên Bái");
            dicQuanHuyen.Add("21303", "Thị xã Nghĩa Lộ");
            dicQuanHuyen.Add("21305", "Huyện Lục Yên");
            dicQuanHuyen.Add("21307", "Huyện Văn Yên");
            dicQuanHuyen.Add("21309", "Huyện Mù Cang Chải");
            dicQuanHuyen.Add("21311", "Huyện Trấn Yên");
            dicQuanHuyen.Add("21313", "Huyện Yên Bình");
            dicQuanHuyen.Add("21315", "Huyện Văn Chấn");
            dicQuanHuyen.Add("21317", "Huyện Trạm Tấu");

            // No blank line separates block "215", which ends at 21517, from block "217", which
            // starts at 21701. The prefix change alone marks the boundary, so the two make 22 Add
            // lines in a row.
            dicQuanHuyen.Add("21501", "Thành phố Thái Nguyên");
            dicQuanHuyen.Add("21503", "Thành phố Sông Công");
            dicQuanHuyen.Add("21505", "Huyện Định Hoá");
            dicQuanHuyen.Add("21507", "Huyện Võ Nhai");
            dicQuanHuyen.Add("21509", "Huyện Phú Lương");
            dicQuanHuyen.Add("21511", "Huyện Đồng Hỷ");
            dicQuanHuyen.Add("21513", "Huyện Đại Từ");
            dicQuanHuyen.Add("21515", "Huyện Phú Bình");
            dicQuanHuyen.Add("21517", "Thị xã Phổ Yên");
            // 21720 sits between 21719 and 21721; block "217" has 13 entries in all.
            dicQuanHuyen.Add("21701", "Thành phố Việt Trì");
            dicQuanHuyen.Add("21703", "Thị xã Phú Thọ");
            dicQuanHuyen.Add("21705", "Huyện Đoan Hùng");
            dicQuanHuyen.Add("21707", "Huyện Hạ Hòa");
            dicQuanHuyen.Add("21709", "Huyện Thanh Ba");
            dicQuanHuyen.Add("21711", "Huyện Phù Ninh");
            dicQuanHuyen.Add("21713", "Huyện Cẩm Khê");
            dicQuanHuyen.Add("21715", "Huyện Yên Lập");
            dicQuanHuyen.Add("21717", "Huyện Tam Nông");
            dicQuanHuyen.Add("21719", "Huyện Thanh Sơn");
            dicQuanHuyen.Add("21720", "Huyện Tân Sơn");
            dicQuanHuyen.Add("21721", "Huyện Lâm Thao");
            dicQuanHuyen.Add("21723", "Huyện Thanh Thuỷ");

            // Block "219" starts with four consecutive keys, 21901 to 21904, then steps by two and
            // skips 21911, going from 21909 to 21913.
            dicQuanHuyen.Add("21901", "Thành phố Vĩnh Yên");
            dicQuanHuyen.Add("21902", "Thị xã Phúc Yên");
            dicQuanHuyen.Add("21903", "Huyện Lập Thạch");
            dicQuanHuyen.Add("21904", "Huyện Tam đảo");
            dicQuanHuyen.Add("21905", "Huyện Tam Dương");
            dicQuanHuyen.Add("21907", "Huyện Vĩnh Tường");
            dicQuanHuyen.Add("21909", "Huyện Yên Lạc");
            dicQuanHuyen.Add("21913", "Huyện Bình Xuyên");
            dicQuanHuyen.Add("21915", "Huyện Sông Lô");

            // 10 entries, 22101 to 22119, none skipped.
            dicQuanHuyen.Add("22101", "Thành phố Bắc Giang");
            dicQuanHuyen.Add("22103", "Huyện Yên Thế");
            dicQuanHuyen.Add("22105", "Huyện Tân Yên");
            dicQuanHuyen.Add("22107", "Huyện Lục Ngạn");
            dicQuanHuyen.Add("22109", "Huyện Hiệp Hòa");
            dicQuanHuyen.Add("22111", "Huyện Lạng Giang");
            dicQuanHuyen.Add("22113", "Huyện Sơn Động");
            dicQuanHuyen.Add("22115", "Huyện Lục Nam");
            dicQuanHuyen.Add("22117", "Huyện Việt Yên");
            dicQuanHuyen.Add("22119", "Huyện Yên Dũng");

            // Block "223" has 8 keys, 22301 to 22315. The Thị xã entry is at 22313, so the unit
            // word in the value tells unit types apart, not the key.
            dicQuanHuyen.Add("22301", "Thành phố Bắc Ninh");
            dicQuanHuyen.Add("22303", "Huyện Yên Phong");
            dicQuanHuyen.Add("22305", "Huyện Quế Võ");
            dicQuanHuyen.Add("22307", "Huyện Tiên Du");
            dicQuanHuyen.Add("22309", "Huyện Thuận Thành");
            dicQuanHuyen.Add("22311", "Huyện Lương Tài");
            dicQuanHuyen.Add("22313", "Thị xã Từ Sơn");
            dicQuanHuyen.Add("22315", "Huyện Gia Bình");

            // Block "225" has 14 entries. Four of them (22501, 22503, 22505, 22509) begin with
            // "Thành phố", so a block can hold more than one city-type entry.
            dicQuanHuyen.Add("22501", "Thành phố Hạ Long");
            dicQuanHuyen.Add("22503", "Thành phố Cẩm Phả");
            dicQuanHuyen.Add("22505", "Thành phố Uông Bí");
            dicQuanHuyen.Add("22507", "Huyện Bình Liêu");
            dicQuanHuyen.Add("22509", "Thành phố Móng cái");
            dicQuanHuyen.Add("22511", "Huyện Hải Hà");
            dicQuanHuyen.Add("22513", "Huyện Tiên Yên");
            dicQuanHuyen.Add("22515", "Huyện Ba Chẽ");
            dicQuanHuyen.Add("22517", "Huyện Vân Đồn");
            dicQuanHuyen.Add("22519", "Huyện Hoành Bồ");
            dicQuanHuyen.Add("22521", "Huyện Đông Triều");
            dicQuanHuyen.Add("22523", "Huyện Cô Tô");
            dicQuanHuyen.Add("22525", "Thị xã Quảng Yên");
            dicQuanHuyen.Add("22527", "Huyện Đầm Hà");

            // Block "301" jumps from 30104 to 30111, leaving 30105 to 30109 unused; it has 10
            // entries.
            dicQuanHuyen.Add("30101", "Thành phố Điện Biên Phủ");
            dicQuanHuyen.Add("30103", "Thị xã Mường Lay");
            dicQuanHuyen.Add("30104", "Huyện Mường Nhé");
            dicQuanHuyen.Add("30111", "Huyện Mường Chà");
            dicQuanHuyen.Add("30113", "Huyện Tủa Chùa");
            dicQuanHuyen.Add("30115", "Huyện Tuần Giáo");
            dicQuanHuyen.Add("30117", "Huyện Điện Biên");
            dicQuanHuyen.Add("30119", "Huyện Điện Biên Đông");
            dicQuanHuyen.Add("30121", "Huyện Mường ảng");
            dicQuanHuyen.Add("30123", "Huyện Nậm Pồ");

            // The prefix "302" lies between "301" and "303", off the odd-prefix pattern of the
            // blocks around it. Deriving block prefixes by stepping by two would miss these 8
            // entries.
            dicQuanHuyen.Add("30201", "Huyện Mường Tè");
            dicQuanHuyen.Add("30202", "Thành Phố Lai Châu");
            dicQuanHuyen.Add("30203", "Huyện Phong Thổ");
            dicQuanHuyen.Add("30205", "Huyện Tam Đường");
            dicQuanHuyen.Add("30207", "Huyện Sìn Hồ");
            dicQuanHuyen.Add("30209", "Huyện Than Uyên");
            dicQuanHuyen.Add("30211", "Huyện Tân Uyên");
            dicQuanHuyen.Add("30213", "Huyện Nậm Nhùn");

            // 12 entries, 30301 to 30323, all odd.
            dicQuanHuyen.Add("30301", "Thành phố Sơn La");
            dicQuanHuyen.Add("30303", "Huyện Quỳnh Nhai");
            dicQuanHuyen.Add("30305", "Huyện Mường La");
            dicQuanHuyen.Add("30307", "Huyện Thuận Châu");
            dicQuanHuyen.Add("30309", "Huyện Bắc Yên");
            dicQuanHuyen.Add("30311", "Huyện Phù Yên");
            dicQuanHuyen.Add("30313", "Huyện Mai Sơn");
            dicQuanHuyen.Add("30315", "Huyện Sông Mã");
            dicQuanHuyen.Add("30317", "Huyện Yên Châu");
            dicQuanHuyen.Add("30319", "Huyện Mộc Châu");
            dicQuanHuyen.Add("30321", "Huyện Sốp Cộp");
            dicQuanHuyen.Add("30323", "Huyện Vân Hồ");

            // 30510 is inserted between 30509 and 30511, giving 11 entries. The value "Huyện Kỳ
            // Sơn" at 30507 is added again at 40309.
            dicQuanHuyen.Add("30501", "Thành phố Hòa Bình");
            dicQuanHuyen.Add("30503", "Huyện Đà Bắc");
            dicQuanHuyen.Add("30505", "Huyện Mai Châu");
            dicQuanHuyen.Add("30507", "Huyện Kỳ Sơn");
            dicQuanHuyen.Add("30509", "Huyện Lương Sơn");
            dicQuanHuyen.Add("30510", "Huyện Cao Phong");
            dicQuanHuyen.Add("30511", "Huyện Kim Bôi");
            dicQuanHuyen.Add("30513", "Huyện Tân Lạc");
            dicQuanHuyen.Add("30515", "Huyện Lạc Sơn");
            dicQuanHuyen.Add("30517", "Huyện Lạc Thuỷ");
            dicQuanHuyen.Add("30519", "Huyện Yên Thuỷ");

            // Block "401" is the second largest after "101": 27 entries from 40101 to 40153, odd
            // suffixes only and none missing.
            dicQuanHuyen.Add("40101", "Thành phố Thanh Hoá");
            dicQuanHuyen.Add("40103", "Thị xã Bỉm Sơn");
            dicQuanHuyen.Add("40105", "Thành phố Sầm Sơn");
            dicQuanHuyen.Add("40107", "Huyện Mường Lát");
            dicQuanHuyen.Add("40109", "Huyện Quan Hoá");
            dicQuanHuyen.Add("40111", "Huyện Quan Sơn");
            dicQuanHuyen.Add("40113", "Huyện Bá Thước");
            dicQuanHuyen.Add("40115", "Huyện Cẩm Thuỷ");
            dicQuanHuyen.Add("40117", "Huyện Lang Chánh");
            dicQuanHuyen.Add("40119", "Huyện Thạch Thành");
            dicQuanHuyen.Add("40121", "Huyện Ngọc Lặc");
            dicQuanHuyen.Add("40123", "Huyện Thường Xuân");
            dicQuanHuyen.Add("40125", "Huyện Như Xuân");
            dicQuanHuyen.Add("40127", "Huyện Như Thanh");
            dicQuanHuyen.Add("40129", "Huyện Vĩnh Lộc");
            dicQuanHuyen.Add("40131", "Huyện Hà Trung");
            dicQuanHuyen.Add("40133", "Huyện Nga Sơn");
            dicQuanHuyen.Add("40135", "Huyện Yên Định");
            dicQuanHuyen.Add("40137", "Huyện Thọ Xuân");
            dicQuanHuyen.Add("40139", "Huyện Hậu Lộc");
            dicQuanHuyen.Add("40141", "Huyện Thiệu Hoá");
            dicQuanHuyen.Add("40143", "Huyện Hoằng Hoá");
            dicQuanHuyen.Add("40145", "Huyện Đông Sơn");
            dicQuanHuyen.Add("40147", "Huyện Triệu Sơn");
            dicQuanHuyen.Add("40149", "Huyện Quảng Xương");
            dicQuanHuyen.Add("40151", "Huyện Nông Cống");
            dicQuanHuyen.Add("40153", "Huyện Tĩnh Gia");

            // 21 entries: the 20 odd suffixes from 01 to 39 plus 40314, the only even key.
            dicQuanHuyen.Add("40301", "Thành phố Vinh");
            dicQuanHuyen.Add("40303", "Thị xã Cửa Lò");
            dicQuanHuyen.Add("40305", "Huyện Quế Phong");
            dicQuanHuyen.Add("40307", "Huyện Quỳ Châu");
            dicQuanHuyen.Add("40309", "Huyện Kỳ Sơn");
            dicQuanHuyen.Add("40311", "Huyện Quỳ Hợp");
            dicQuanHuyen.Add("40313", "Huyện Nghĩa Đàn");
            dicQuanHuyen.Add("40314", "Thị xã Thái Hòa");
            dicQuanHuyen.Add("40315", "Huyện Tương Dương");
            dicQuanHuyen.Add("40317", "Huyện Quỳnh Lưu");
            dicQuanHuyen.Add("40319", "Huyện Tân Kỳ");
            dicQuanHuyen.Add("40321", "Huyện Con Cuông");
            dicQuanHuyen.Add("40323", "Huyện Yên Thành");
            dicQuanHuyen.Add("40325", "Huyện Diễn Châu");
            dicQuanHuyen.Add("40327", "Huyện Anh Sơn");
            dicQuanHuyen.Add("40329", "Huyện Đô Lương");
            dicQuanHuyen.Add("40331", "Huyện Thanh Chương");
            dicQuanHuyen.Add("40333", "Huyện Nghi Lộc");
            dicQuanHuyen.Add("40335", "Huyện Nam Đàn");
            dicQuanHuyen.Add("40337", "Huyện Hưng Nguyên");
            dicQuanHuyen.Add("40339", "Thị xã Hoàng Mai");

            dicQuanHuyen.Add("40501", "Thành phố Hà Tĩnh");
            dicQuanHuyen.Add("40503", "Thị xã Hồng Lĩnh");
            dicQuanHuyen.Add("40505", "Huyện Nghi Xuân");
            dicQuanHuyen.Add("40507", "Huyện Đức Thọ");
            dicQuanHuyen.Add("40509", "Huyện Hương Sơn");
            dicQuanHuyen.Add("40511", "Huyện Can Lộc");
            dicQuanHuyen.Add("40513", "Huyện Thạch Hà");
            dicQuanHuyen.Add("40515", "Huyện Cẩm Xuyên");
            dicQuanHuyen.Add("40517", "Huyện Hương Khê");
            dicQuanHuyen.Add("40519", "Huyện Kỳ Anh");
            // 40519 and 40520 have values that differ only in the unit word, "Huyện" versus "Thị
            // xã". A lookup that dropped the unit word would make them collide.
            dicQuanHuyen.Add("40520", "Thị xã Kỳ Anh");
            dicQuanHuyen.Add("40521", "Huyện Vũ Quang");
            dicQuanHuyen.Add("40523", "Huyện Lộc Hà");

            // Block "407" has 8 entries, 40701 to 40715.
            dicQuanHuyen.Add("40701", "Thành phố Đồng Hới");
            dicQuanHuyen.Add("40703", "Huyện Tuyên Hoá");
            dicQuanHuyen.Add("40705", "Huyện Minh Hoá");
            dicQuanHuyen.Add("40707", "Huyện Quảng Trạch");
            dicQuanHuyen.Add("40709", "Huyện Bố Trạch");
            dicQuanHuyen.Add("40711", "Huyện Quảng Ninh");
            dicQuanHuyen.Add("40713", "Huyện Lệ Thuỷ");
            dicQuanHuyen.Add("40715", "Thị Xã Ba Đồn");

            // 10 entries, 40901 to 40919.
            dicQuanHuyen.Add("40901", "Thành phố Đông Hà");
            dicQuanHuyen.Add("40903", "Thị xã Quảng Trị");
            dicQuanHuyen.Add("40905", "Huyện Vĩnh Linh");
            dicQuanHuyen.Add("40907", "Huyện Gio Linh");
            dicQuanHuyen.Add("40909", "Huyện Cam Lộ");
            dicQuanHuyen.Add("40911", "Huyện Triệu Phong");
            dicQuanHuyen.Add("40913", "Huyện Hải Lăng");
            dicQuanHuyen.Add("40915", "Huyện Hướng Hoá");
            dicQuanHuyen.Add("40917", "Huyện Đa Krông");
            dicQuanHuyen.Add("40919", "Huyện Đảo Cồn Cỏ");

            // 9 entries, 41101 to 41117. The values spell the unit word as both "Thị Xã" (41107)
            // and "Thị xã" (41111).
            dicQuanHuyen.Add("41101", "Thành phố Huế");
            dicQuanHuyen.Add("41103", "Huyện Phong Điền");
            dicQuanHuyen.Add("41105", "Huyện Quảng Điền");
            dicQuanHuyen.Add("41107", "Thị Xã Hương Trà");
            dicQuanHuyen.Add("41109", "Huyện Phú Vang");
            dicQuanHuyen.Add("41111", "Thị xã Hương Thuỷ");
            dicQuanHuyen.Add("41113", "Huyện Phú Lộc");
            dicQuanHuyen.Add("41115", "Huyện A Lưới");
            dicQuanHuyen.Add("41117", "Huyện Nam Đông");

            // Block "501" opens the 5xxxx range with 8 entries. Like "101" and "701", its 01 entry
            // is a Quận rather than a Thành phố.
            dicQuanHuyen.Add("50101", "Quận Hải Châu");
            dicQuanHuyen.Add("50103", "Quận Thanh Khê");
            dicQuanHuyen.Add("50105", "Quận Sơn Trà");
            dicQuanHuyen.Add("50107", "Quận Ngũ Hành Sơn");
            dicQuanHuyen.Add("50109", "Quận Liên Chiểu");
            dicQuanHuyen.Add("50111", "Huyện Hòa Vang");
            dicQuanHuyen.Add("50113", "Huyện Đảo Hoàng Sa");
            dicQuanHuyen.Add("50115", "Quận Cẩm Lệ");

            // Block "503" has 18 entries: the 15 odd suffixes from 01 to 29, since (29 − 1) / 2 +
            // 1 = 15, plus the even keys 50302, 50304 and 50318.
            dicQuanHuyen.Add("50301", "Thành phố Tam Kỳ");
            dicQuanHuyen.Add("50302", "Huyện Phú Ninh");
            dicQuanHuyen.Add("50303", "Thành phố Hội An");
            dicQuanHuyen.Add("50304", "Huyện Tây Giang");
            dicQuanHuyen.Add("50305", "Huyện Đông Giang");
            dicQuanHuyen.Add("50307", "Huyện Đại Lộc");
            dicQuanHuyen.Add("50309", "Huyện Điện Bàn");
            dicQuanHuyen.Add("50311", "Huyện Duy Xuyên");
            dicQuanHuyen.Add("50313", "Huyện Nam Giang");
            dicQuanHuyen.Add("50315", "Huyện Thăng Bình");
            dicQuanHuyen.Add("50317", "Huyện Quế Sơn");
            dicQuanHuyen.Add("50318", "Huyện Nông Sơn");
            dicQuanHuyen.Add("50319", "Huyện Hiệp Đức");
            dicQuanHuyen.Add("50321", "Huyện Tiên Phước");
            dicQuanHuyen.Add("50323", "Huyện Phước Sơn");
            dicQuanHuyen.Add("50325", "Huyện Núi Thành");
            dicQuanHuyen.Add("50327", "Huyện Bắc Trà My");
            dicQuanHuyen.Add("50329", "Huyện Nam Trà My");

            // 14 entries: the 13 odd suffixes from 01 to 25 plus 50508.
            dicQuanHuyen.Add("50501", "Thành phố Quảng Ngãi");
            dicQuanHuyen.Add("50503", "Huyện Lý Sơn");
            dicQuanHuyen.Add("50505", "Huyện Bình Sơn");
            dicQuanHuyen.Add("50507", "Huyện Trà Bồng");
            dicQuanHuyen.Add("50508", "Huyện Tây Trà");
            dicQuanHuyen.Add("50509", "Huyện Sơn Tịnh");
            dicQuanHuyen.Add("50511", "Huyện Sơn Tây");
            dicQuanHuyen.Add("50513", "Huyện Sơn Hà");
            dicQuanHuyen.Add("50515", "Huyện Tư Nghĩa");
            dicQuanHuyen.Add("50517", "Huyện Nghĩa Hành");
            dicQuanHuyen.Add("50519", "Huyện Minh Long");
            dicQuanHuyen.Add("50521", "Huyện Mộ Đức");
            dicQuanHuyen.Add("50523", "Huyện Đức Phổ");
            dicQuanHuyen.Add("50525", "Huyện Ba Tơ");

            // 11 entries, 50701 to 50721, all odd.
            dicQuanHuyen.Add("50701", "Thành phố Quy Nhơn");
            dicQuanHuyen.Add("50703", "Huyện An Lão");
            dicQuanHuyen.Add("50705", "Huyện Hòai Nhơn");
            dicQuanHuyen.Add("50707", "Huyện Hòai Ân");
            dicQuanHuyen.Add("50709", "Huyện Phù Mỹ");
            dicQuanHuyen.Add("50711", "Huyện Vĩnh Thạnh");
            dicQuanHuyen.Add("50713", "Huyện Phù Cát");
            dicQuanHuyen.Add("50715", "Huyện Tây Sơn");
            dicQuanHuyen.Add("50717", "Thị Xã An Nhơn");
            dicQuanHuyen.Add("50719", "Huyện Tuy Phước");
            dicQuanHuyen.Add("50721", "Huyện Vân Canh");

            // 9 entries. 50912 is the even key between 50911 and 50913, and 50901 uses the short
            // prefix "TP".
            dicQuanHuyen.Add("50901", "TP Tuy Hòa");
            dicQuanHuyen.Add("50903", "Huyện Đồng Xuân");
            dicQuanHuyen.Add("50905", "Thị xã Sông Cầu");
            dicQuanHuyen.Add("50907", "Huyện Tuy An");
            dicQuanHuyen.Add("50909", "Huyện Sơn Hòa");
            dicQuanHuyen.Add("50911", "Huyện Đông Hòa");
            dicQuanHuyen.Add("50912", "Huyện Tây Hòa");
            dicQuanHuyen.Add("50913", "Huyện Sông Hinh");
            dicQuanHuyen.Add("50915", "Huyện Phú Hòa");

            // 9 entries, 51101 to 51117, all odd, with two "Thành phố" values at 51101 and 51109.
            dicQuanHuyen.Add("51101", "Thành phố Nha Trang");
            dicQuanHuyen.Add("51103", "Huyện Vạn Ninh");
            dicQuanHuyen.Add("51105", "Thị xã Ninh Hòa");
            dicQuanHuyen.Add("51107", "Huyện Diên Khánh");
            dicQuanHuyen.Add("51109", "Thành phố Cam Ranh");
            dicQuanHuyen.Add("51111", "Huyện Khánh Vĩnh");
            dicQuanHuyen.Add("51113", "Huyện Khánh Sơn");
            dicQuanHuyen.Add("51115", "Huyện Trường Sa");
            dicQuanHuyen.Add("51117", "Huyện Cam Lâm");

            // 10 entries: the 8 odd suffixes from 01 to 15 plus the even keys 60108 and 60114.
            dicQuanHuyen.Add("60101", "Thành phố Kon Tum");
            dicQuanHuyen.Add("60103", "Huyện Đắk Glei");
            dicQuanHuyen.Add("60105", "Huyện Ngọc Hồi");
            dicQuanHuyen.Add("60107", "Huyện Đắk Tô");
            dicQuanHuyen.Add("60108", "Huyện Kon Rẫy");
            dicQuanHuyen.Add("60109", "Huyện Kon Plông");
            dicQuanHuyen.Add("60111", "Huyện Đắk Hà");
            dicQuanHuyen.Add("60113", "Huyện Sa Thầy");
            dicQuanHuyen.Add("60114", "Huyện Ia H'Drai");
            dicQuanHuyen.Add("60115", "Huyện  Tu Mơ Rông");

            // 17 entries: the 16 odd suffixes from 01 to 31 plus 60320.
            dicQuanHuyen.Add("60301", "Thành phố  Pleiku");
            dicQuanHuyen.Add("60303", "Huyện Kbang");
            dicQuanHuyen.Add("60305", "Huyện Mang Yang");
            dicQuanHuyen.Add("60307", "Huyện Chư Păh");
            dicQuanHuyen.Add("60309", "Huyện Ia Grai");
            dicQuanHuyen.Add("60311", "Thị xã An Khê");
            dicQuanHuyen.Add("60313", "Huyện Kông Chro");
            dicQuanHuyen.Add("60315", "Huyện Đức Cơ");
            dicQuanHuyen.Add("60317", "Huyện Chư Prông");
            dicQuanHuyen.Add("60319", "Huyện Chư Sê");
            dicQuanHuyen.Add("60320", "Huyện IaPa");
            dicQuanHuyen.Add("60321", "Thị xã Ayun Pa");
            dicQuanHuyen.Add("60323", "Huyện Krông Pa");
            dicQuanHuyen.Add("60325", "Huyện Đak Đoa");
            dicQuanHuyen.Add("60327", "Huyện Đắk Pơ");
            dicQuanHuyen.Add("60329", "Huyện Phú Thiện");
            dicQuanHuyen.Add("60331", "Huyện Chư Pưh");

            // 15 entries with gaps. After 60519 the keys go to 60523, 60525, 60531, 60537 and
            // 60539, so 60521, 60527, 60529, 60533 and 60535 are unused.
            dicQuanHuyen.Add("60501", "TP.Buôn Ma Thuột");
            dicQuanHuyen.Add("60503", "Huyện Ea H'leo");
            dicQuanHuyen.Add("60505", "Huyện Ea Súp");
            dicQuanHuyen.Add("60507", "Huyện Krông Năng");
            dicQuanHuyen.Add("60509", "Thị xã Buôn Hồ");
            dicQuanHuyen.Add("60511", "Huyện Buôn Đôn");
            dicQuanHuyen.Add("60513", "Huyện Cư M'gar");
            dicQuanHuyen.Add("60515", "Huyện Ea Kar");
            dicQuanHuyen.Add("60517", "Huyện M'ĐrắK");
            dicQuanHuyen.Add("60519", "Huyện Krông Pắk");
            dicQuanHuyen.Add("60523", "Huyện Krông A Na");
            dicQuanHuyen.Add("60525", "Huyện Krông Bông");
            dicQuanHuyen.Add("60531", "Huyện Lắk");
            dicQuanHuyen.Add("60537", "Huyện Cư Kuin");
            dicQuanHuyen.Add("60539", "Huyện Krông Búk");

            // Block "606" has no 01 key; its 8 entries run from 60603 to 60617. Code that expects
            // each block to start at suffix 01 would not find a start here.
            dicQuanHuyen.Add("60603", "Huyện Cư Jút");
            dicQuanHuyen.Add("60605", "Huyện Krông Nô");
            dicQuanHuyen.Add("60607", "Huyện Đắk Mil");
            dicQuanHuyen.Add("60609", "Huyện Đắk Song");
            dicQuanHuyen.Add("60611", "Huyện Đắk R'Lấp");
            dicQuanHuyen.Add("60613", "Thị xã Gia Nghĩa");
            dicQuanHuyen.Add("60615", "Huyện Đắk Glong");
            dicQuanHuyen.Add("60617", "Huyện Tuy Đức");

            // 24 entries. The first twelve values are "Quận" plus a number, and their keys step by
            // two, so "Quận 10" is 70119, not 70110: the number in the name is not the key suffix.
            dicQuanHuyen.Add("70101", "Quận 1");
            dicQuanHuyen.Add("70103", "Quận 2");
            dicQuanHuyen.Add("70105", "Quận 3");
            dicQuanHuyen.Add("70107", "Quận 4");
            dicQuanHuyen.Add("70109", "Quận 5");
            dicQuanHuyen.Add("70111", "Quận 6");
            dicQuanHuyen.Add("70113", "Quận 7");
            dicQuanHuyen.Add("70115", "Quận 8");
            dicQuanHuyen.Add("70117", "Quận 9");
            dicQuanHuyen.Add("70119", "Quận 10");
            dicQuanHuyen.Add("70121", "Quận 11");
            dicQuanHuyen.Add("70123", "Quận 12");
            dicQuanHuyen.Add("70125", "Quận Gò Vấp");
            dicQuanHuyen.Add("70127", "Quận Tân Bình");
            // 70128 and 70134 are the two even keys here. The 22 odd keys from 01 to 43 plus these
            // two give 24.
            dicQuanHuyen.Add("70128", "Quận Tân phú");
            dicQuanHuyen.Add("70129", "Quận Bình Thạnh");
            dicQuanHuyen.Add("70131", "Quận Phú Nhuận");
            dicQuanHuyen.Add("70133", "Quận Thủ Đức");
            dicQuanHuyen.Add("70134", "Quận Bình Tân");
            dicQuanHuyen.Add("70135", "Huyện Củ Chi");
            dicQuanHuyen.Add("70137", "Huyện Hóc Môn");
            dicQuanHuyen.Add("70139", "Huyện Bình Chánh");
            dicQuanHuyen.Add("70141", "Huyện Nhà Bè");
            dicQuanHuyen.Add("70143", "Huyện Cần Giờ");

            // 12 entries, 70301 to 70323, all odd. "Huyện Bảo Lâm" at 70313 repeats the value at
            // 20323.
            dicQuanHuyen.Add("70301", "Thành phố Đà Lạt");
            dicQuanHuyen.Add("70303", "Thành phố Bảo Lộc");
            dicQuanHuyen.Add("70305", "Huyện Lạc Dương");
            dicQuanHuyen.Add("70307", "Huyện Đơn Dương");
            dicQuanHuyen.Add("70309", "Huyện Đức Trọng");
            dicQuanHuyen.Add("70311", "Huyện Lâm Hà");
            dicQuanHuyen.Add("70313", "Huyện Bảo Lâm");
            dicQuanHuyen.Add("70315", "Huyện Di Linh");
            dicQuanHuyen.Add("70317", "Huyện Đạ Huoai");
            dicQuanHuyen.Add("70319", "Huyện Đạ Tẻh");
            dicQuanHuyen.Add("70321", "Huyện Cát Tiên");
            dicQuanHuyen.Add("70323", "Huyện Đam Rông");

            // 7 entries. 70501 uses "TP." with a full stop, another prefix form.
            dicQuanHuyen.Add("70501", "TP. Phan Rang-Tháp Chàm");
            dicQuanHuyen.Add("70503", "Huyện Ninh Sơn");
            dicQuanHuyen.Add("70505", "Huyện Ninh Hải");
            dicQuanHuyen.Add("70507", "Huyện Ninh Phước");
            dicQuanHuyen.Add("70509", "Huyện Bác ái");
            dicQuanHuyen.Add("70511", "Huyện Thuận Bắc");
            dicQuanHuyen.Add("70513", "Huyện Thuận Nam");

            // Block "707" opens with a Huyện at 70701 and holds its Thành phố at 70711. The even
            // keys 70706 and 70710 bring it to 10 entries.
            dicQuanHuyen.Add("70701", "Huyện Đồng Phú");
            dicQuanHuyen.Add("70703", "Thị xã  Phước Long");
            dicQuanHuyen.Add("70705", "Huyện Lộc Ninh");
            dicQuanHuyen.Add("70706", "Huyện Bù Đốp");
            dicQuanHuyen.Add("70707", "Huyện Bù Đăng");
            dicQuanHuyen.Add("70709", "Thị xã Bình Long");
            dicQuanHuyen.Add("70710", "Huyện Chơn Thành");
            dicQuanHuyen.Add("70711", "Thành phố Đồng Xoài");
            dicQuanHuyen.Add("70713", "Huyện Hớn Quản");
            dicQuanHuyen.Add("70715", "Huyện Bù Gia Mập");

            // 9 entries, 70901 to 70917.
            dicQuanHuyen.Add("70901", "Thành phố Tây Ninh");
            dicQuanHuyen.Add("70903", "Huyện Tân Biên");
            dicQuanHuyen.Add("70905", "Huyện Tân Châu");
            dicQuanHuyen.Add("70907", "Huyện Dương Minh Châu");
            // This is the first of 10 entries whose value is exactly "Huyện Châu Thành": 70909,
            // 80121, 80321, 80519, 80707, 81103, 81309, 81605, 81705 and 81915. A search by this
            // name alone cannot pick one key.
            dicQuanHuyen.Add("70909", "Huyện Châu Thành");
            dicQuanHuyen.Add("70911", "Huyện Hòa Thành");
            dicQuanHuyen.Add("70913", "Huyện Bến Cầu");
            dicQuanHuyen.Add("70915", "Huyện Gò Dầu");
            dicQuanHuyen.Add("70917", "Huyện Trảng Bàng");

            // 9 entries, 71101 to 71117, odd only.
            dicQuanHuyen.Add("71101", "Thành phố Thủ Dầu Một");
            dicQuanHuyen.Add("71103", "Thị Xã Bến Cát");
            dicQuanHuyen.Add("71105", "Thị xã Tân Uyên");
            dicQuanHuyen.Add("71107", "Thị xã Thuận An");
            dicQuanHuyen.Add("71109", "Thị xã Dĩ An");
            dicQuanHuyen.Add("71111", "Huyện Phú Giáo");
            dicQuanHuyen.Add("71113", "Huyện Dầu Tiếng");
            dicQuanHuyen.Add("71115", "Huyện Bàu Bàng");
            dicQuanHuyen.Add("71117", "Huyện Bắc Tân Uyên");

            // 11 entries: the 9 odd suffixes from 01 to 17 plus the even keys 71302 and 71308.
            dicQuanHuyen.Add("71301", "Thành phố Biên Hòa");
            dicQuanHuyen.Add("71302", "Thị xã Long khánh");
            dicQuanHuyen.Add("71303", "Huyện Tân Phú");
            dicQuanHuyen.Add("71305", "Huyện Định Quán");
            dicQuanHuyen.Add("71307", "Huyện Vĩnh Cửu");
            dicQuanHuyen.Add("71308", "Huyện Trảng Bom");
            dicQuanHuyen.Add("71309", "Huyện Thống Nhất");
            dicQuanHuyen.Add("71311", "Huyện Cẩm Mỹ");
            dicQuanHuyen.Add("71313", "Huyện Xuân Lộc");
            dicQuanHuyen.Add("71315", "Huyện Long Thành");
            dicQuanHuyen.Add("71317", "Huyện Nhơn Trạch");

            // 10 entries: the 9 odd suffixes from 01 to 17 plus 71514, which sits between 71513
            // and 71515.
            dicQuanHuyen.Add("71501", "Thành phố  Phan Thiết");
            dicQuanHuyen.Add("71503", "Huyện Tuy Phong");
            dicQuanHuyen.Add("71505", "Huyện Bắc Bình");
            dicQuanHuyen.Add("71507", "Huyện Hàm Thuận Bắc");
            dicQuanHuyen.Add("71509", "Huyện Hàm Thuận Nam");
            dicQuanHuyen.Add("71511", "Huyện Tánh Linh");
            dicQuanHuyen.Add("71513", "Thị xã La Gi");
            dicQuanHuyen.Add("71514", "Huyện Hàm Tân");
            dicQuanHuyen.Add("71515", "Huyện Đức Linh");
            dicQuanHuyen.Add("71517", "Huyện Phú Quý");

            // 8 entries, 71701 to 71713, with 71712 as the one even key.
            dicQuanHuyen.Add("71701", "Thành Phố Vũng Tàu");
            dicQuanHuyen.Add("71703", "Thành phố Bà Rịa");
            dicQuanHuyen.Add("71705", "Huyện Châu Đức");
            dicQuanHuyen.Add("71707", "Huyện Xuyên Mộc");
            dicQuanHuyen.Add("71709", "Thị xã Phú Mỹ");
            dicQuanHuyen.Add("71711", "Huyện Long Điền");
            dicQuanHuyen.Add("71712", "Huyện Đất đỏ");
            dicQuanHuyen.Add("71713", "Huyện Côn Đảo");

            // Block "801" opens the 8xxxx range with 15 entries, 80101 to 80129, all odd.
            dicQuanHuyen.Add("80101", "Thành phố Tân An");
            dicQuanHuyen.Add("80103", "Huyện Tân Hưng");
            dicQuanHuyen.Add("80105", "Huyện Vĩnh Hưng");
            dicQuanHuyen.Add("80107", "Huyện Mộc Hoá");
            dicQuanHuyen.Add("80109", "Huyện Tân Thạnh");
            dicQuanHuyen.Add("80111", "Huyện Thạnh Hoá");
            dicQuanHuyen.Add("80113", "Huyện Đức Huệ");
            dicQuanHuyen.Add("80115", "Huyện Đức Hòa");
            dicQuanHuyen.Add("80117", "Huyện Bến Lức");
            dicQuanHuyen.Add("80119", "Huyện Thủ Thừa");
            // 80121 reuses the "Huyện Châu Thành" value; only the "801" prefix tells it apart from
            // the other nine.
            dicQuanHuyen.Add("80121", "Huyện Châu Thành");
            dicQuanHuyen.Add("80123", "Huyện Tân Trụ");
            dicQuanHuyen.Add("80125", "Huyện Cần Đước");
            dicQuanHuyen.Add("80127", "Huyện Cần Giuộc");
            dicQuanHuyen.Add("80129", "Thị xã Kiến Tường");

            // 12 entries, 80301 to 80323. "Huyện Tam Nông" at 80309 repeats the value at 21717.
            dicQuanHuyen.Add("80301", "Thành phố Cao Lãnh");
            dicQuanHuyen.Add("80303", "Thành phố Sa Đéc");
            dicQuanHuyen.Add("80305", "Huyện Tân Hồng");
            dicQuanHuyen.Add("80307", "Huyện Hồng Ngự");
            dicQuanHuyen.Add("80309", "Huyện Tam Nông");
            dicQuanHuyen.Add("80311", "Huyện Thanh Bình");
            dicQuanHuyen.Add("80313", "Huyện Tháp Mười");
            dicQuanHuyen.Add("80315", "Huyện Cao Lãnh");
            dicQuanHuyen.Add("80317", "Huyện Lấp Vò");
            dicQuanHuyen.Add("80319", "Huyện Lai Vung");
            dicQuanHuyen.Add("80321", "Huyện Châu Thành");
            dicQuanHuyen.Add("80323", "Thị xã Hồng Ngự");

            // 11 entries, 80501 to 80521. "Huyện Phú Tân" at 80509 is added again at 82308.
            dicQuanHuyen.Add("80501", "Thành phố Long Xuyên");
            dicQuanHuyen.Add("80503", "Thành phố Châu Đốc");
            dicQuanHuyen.Add("80505", "Huyện An Phú");
            dicQuanHuyen.Add("80507", "Thị xã Tân Châu");
            dicQuanHuyen.Add("80509", "Huyện Phú Tân");
            dicQuanHuyen.Add("80511", "Huyện Châu Phú");
            dicQuanHuyen.Add("80513", "Huyện Tịnh Biên");
            dicQuanHuyen.Add("80515", "Huyện Tri Tôn");
            dicQuanHuyen.Add("80517", "Huyện Chợ Mới");
            dicQuanHuyen.Add("80519", "Huyện Châu Thành");
            dicQuanHuyen.Add("80521", "Huyện Thoại Sơn");

            // 11 entries. 80709 and 80721 share a place name but carry different unit words, so
            // they stay distinct values.
            dicQuanHuyen.Add("80701", "Thành phố Mỹ Tho");
            dicQuanHuyen.Add("80703", "Thị xã Gò Công");
            dicQuanHuyen.Add("80705", "Huyện Tân Phước");
            dicQuanHuyen.Add("80707", "Huyện Châu Thành");
            dicQuanHuyen.Add("80709", "Huyện Cai Lậy");
            dicQuanHuyen.Add("80711", "Huyện Chợ Gạo");
            dicQuanHuyen.Add("80713", "Huyện Cái Bè");
            dicQuanHuyen.Add("80715", "Huyện Gò Công Tây");
            dicQuanHuyen.Add("80717", "Huyện Gò Công Đông");
            dicQuanHuyen.Add("80719", "Huyện Tân Phú Đông");
            dicQuanHuyen.Add("80721", "Thị Xã Cai Lậy");

            // 8 entries; 80908 is the even key between 80907 and 80909.
            dicQuanHuyen.Add("80901", "Thành phố Vĩnh Long");
            dicQuanHuyen.Add("80903", "Huyện Long Hồ");
            dicQuanHuyen.Add("80905", "Huyện Mang Thít");
            dicQuanHuyen.Add("80907", "Thị xã Bình Minh");
            dicQuanHuyen.Add("80908", "Huyện Bình Tân");
            dicQuanHuyen.Add("80909", "Huyện Tam Bình");
            dicQuanHuyen.Add("80911", "Huyện Trà Ôn");
            dicQuanHuyen.Add("80913", "Huyện Vũng Liêm");

            // 9 entries. 81107 and 81108 are adjacent keys whose values differ by one word.
            dicQuanHuyen.Add("81101", "Thành phố Bến Tre");
            dicQuanHuyen.Add("81103", "Huyện Châu Thành");
            dicQuanHuyen.Add("81105", "Huyện Chợ Lách");
            dicQuanHuyen.Add("81107", "Huyện Mỏ Cày Nam");
            dicQuanHuyen.Add("81108", "Huyện Mỏ Cày Bắc");
            dicQuanHuyen.Add("81109", "Huyện Giồng Trôm");
            dicQuanHuyen.Add("81111", "Huyện Bình Đại");
            dicQuanHuyen.Add("81113", "Huyện Ba Tri");
            dicQuanHuyen.Add("81115", "Huyện Thạnh Phú");

            // 15 entries: the 14 odd suffixes from 01 to 27 plus 81304.
            dicQuanHuyen.Add("81301", "Thành phố Rạch Giá");
            dicQuanHuyen.Add("81303", "Huyện Kiên Lương");
            dicQuanHuyen.Add("81304", "Huyện Giang Thành");
            dicQuanHuyen.Add("81305", "Huyện Hòn Đất");
            dicQuanHuyen.Add("81307", "Huyện Tân Hiệp");
            dicQuanHuyen.Add("81309", "Huyện Châu Thành");
            dicQuanHuyen.Add("81311", "Huyện Giồng Riềng");
            dicQuanHuyen.Add("81313", "Huyện Gò Quao");
            dicQuanHuyen.Add("81315", "Huyện An Biên");
            dicQuanHuyen.Add("81317", "Huyện An Minh");
            dicQuanHuyen.Add("81319", "Huyện Vĩnh Thuận");
            dicQuanHuyen.Add("81321", "Huyện Phú Quốc");
            dicQuanHuyen.Add("81323", "Huyện Kiên Hải");
            dicQuanHuyen.Add("81325", "Thành phố Hà Tiên");
            dicQuanHuyen.Add("81327", "Huyện U Minh Thượng");

            // Block "815" also has no 01 key and has a gap: 81503 and 81505, then 81519 to 81531,
            // leaving 81507 to 81517 unused; it has 9 entries.
            dicQuanHuyen.Add("81503", "Quận Thốt Nốt");
            dicQuanHuyen.Add("81505", "Quận Ô Môn");
            dicQuanHuyen.Add("81519", "Quận Ninh Kiều");
            dicQuanHuyen.Add("81521", "Quận Bình Thuỷ");
            dicQuanHuyen.Add("81523", "Quận Cái Răng");
            dicQuanHuyen.Add("81525", "Huyện Vĩnh Thạnh");
            dicQuanHuyen.Add("81527", "Huyện Cờ Đỏ");
            dicQuanHuyen.Add("81529", "Huyện Phong Điền");
            dicQuanHuyen.Add("81531", "Huyện Thới Lai");

            // Prefix "816" is another even-valued block, between "815" and "817". It has 7
            // entries, with 81608 as the even key and "Tp" as the prefix at 81601.
            dicQuanHuyen.Add("81601", "Tp Vị Thanh");
            dicQuanHuyen.Add("81603", "Huyện Châu Thành A");
            dicQuanHuyen.Add("81605", "Huyện Châu Thành");
            dicQuanHuyen.Add("81607", "Thị  Xã Ngã Bảy");
            dicQuanHuyen.Add("81608", "Huyện Phụng Hiệp");
            dicQuanHuyen.Add("81609", "Huyện Vị Thủy");
            dicQuanHuyen.Add("81611", "Huyện Long Mỹ");

            // 8 entries, 81701 to 81715.
            dicQuanHuyen.Add("81701", "Thành phố Trà Vinh");
            dicQuanHuyen.Add("81703", "Huyện Càng Long");
            dicQuanHuyen.Add("81705", "Huyện Châu Thành");
            dicQuanHuyen.Add("81707", "Huyện Cầu Kè");
            dicQuanHuyen.Add("81709", "Huyện Tiểu Cần");
            dicQuanHuyen.Add("81711", "Huyện Cầu Ngang");
            dicQuanHuyen.Add("81713", "Huyện Trà Cú");
            dicQuanHuyen.Add("81715", "Huyện Duyên Hải");

            // 11 entries: the 9 odd suffixes from 01 to 17 plus the even keys 81906 and 81912.
            dicQuanHuyen.Add("81901", "Thành phố Sóc Trăng");
            dicQuanHuyen.Add("81903", "Huyện Kế Sách");
            dicQuanHuyen.Add("81905", "Huyện Long Phú");
            dicQuanHuyen.Add("81906", "Huyện Cù Lao Dung");
            dicQuanHuyen.Add("81907", "Huyện Mỹ Tú");
            dicQuanHuyen.Add("81909", "Huyện Mỹ Xuyên");
            dicQuanHuyen.Add("81911", "Huyện Thạnh Trị");
            dicQuanHuyen.Add("81912", "Thị Xã Ngã Năm");
            dicQuanHuyen.Add("81913", "Thị Xã Vĩnh Châu");
            dicQuanHuyen.Add("81915", "Huyện Châu Thành");
            dicQuanHuyen.Add("81917", "Huyện Trần Đề");

            // 7 entries, with 82106 as the one even key.
            dicQuanHuyen.Add("82101", "Thành Phố Bạc Liêu");
            dicQuanHuyen.Add("82103", "Huyện Hồng Dân");
            dicQuanHuyen.Add("82105", "Huyện Vĩnh Lợi");
            dicQuanHuyen.Add("82106", "Huyện Hòa Bình");
            dicQuanHuyen.Add("82107", "Thị Xã Giá Rai");
            dicQuanHuyen.Add("82109", "Huyện Phước Long");
            dicQuanHuyen.Add("82111", "Huyện Đông Hải");

            // 9 entries. 82308 and 82312 are even keys between odd neighbours.
            dicQuanHuyen.Add("82301", "Thành phố Cà Mau");
            dicQuanHuyen.Add("82303", "Huyện Thới Bình");
            dicQuanHuyen.Add("82305", "Huyện U Minh");
            dicQuanHuyen.Add("82307", "Huyện Trần Văn Thời");
            dicQuanHuyen.Add("82308", "Huyện Phú Tân");
            dicQuanHuyen.Add("82309", "Huyện Cái Nước");
            dicQuanHuyen.Add("82311", "Huyện Đầm Dơi");
            dicQuanHuyen.Add("82312", "Huyện Năm Căn");
            dicQuanHuyen.Add("82313", "Huyện Ngọc Hiển");

            // 99999 belongs to no three-digit block and is the highest key, so it stays last
            // whether keys are sorted as numbers or as text. Its value "Khác" (Vietnamese for
            // "other") is the only one without a unit word.
            dicQuanHuyen.Add("99999", "Khác");
        }
    }
}
