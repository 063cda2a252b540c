/*
 * Holds the state that HouseholdBusinessTaxForm's methods work from: catalog dictionaries and
 * lists, sheet cell and column positions, formula text, XML node paths, and header and period
 * info. Every field is set by an initializer, which C# runs when each instance is created, so each
 * form object resolves its own cell and column positions once. The formula strings are static and
 * so shared by all instances. Cell positions are given as column letters and a row number joined
 * by an underscore, and column positions as letters alone.
 */
using System.Collections.Generic;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        /// <summary>
        /// Every dictionary here starts empty. Each string-to-string[] catalog is paired with a
        /// string-to-string dictionary ending in Tmp, except dicDMDonVi, which stands alone between
        /// dicDMKhoangSan and its Tmp partner.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        Dictionary<string, string[]> environmentTaxCatalog = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        Dictionary<string, string[]> mineralEnvTaxCatalog = new Dictionary<string, string[]>();
        Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        /// <summary>
        /// Both catalog item lists start empty rather than null, so they can be iterated before
        /// anything is added.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        private List<HTKKDanhmuc.CatalogItem> _dmBVMTData = new List<HTKKDanhmuc.CatalogItem>();
        private bool isNewCatalog = false;
        /// <summary>
        /// Each formula adds column R to column AD on one row, for example fmlCt19 gives R40+AD40.
        /// The rows run 40 to 44, 46 to 50, then 52, 54 and 57 to 61, so rows 45, 51, 53, 55 and 56
        /// get no formula here.
        /// </summary>
        private static string fmlCt19 = "R40+AD40";
        private static string fmlCt20 = "R41+AD41";
        private static string fmlCt21 = "R42+AD42";
        private static string fmlCt22 = "R43+AD43";
        private static string fmlCt23 = "R44+AD44";
        private static string fmlCt24 = "R46+AD46";
        private static string fmlCt25 = "R47+AD47";
        private static string fmlCt26 = "R48+AD48";
        private static string fmlCt27 = "R49+AD49";
        private static string fmlCt28 = "R50+AD50";
        private static string fmlCt29 = "R52+AD52";
        private static string fmlCt31 = "R54+AD54";
        private static string fmlCt33 = "R57+AD57";
        private static string fmlCt34 = "R58+AD58";
        private static string fmlCt35 = "R59+AD59";
        private static string fmlCt36 = "R60+AD60";
        private static string fmlCt37 = "R61+AD61";

        /// <summary>
        /// The two cells share row 48 in adjacent columns AC and AD.
        /// </summary>
        int[] cellPhuLuc01_3 = GeneralFunctions.ArrayCellId("AC_48");
        int[] cellPhuLuc01_4 = GeneralFunctions.ArrayCellId("AD_48");
        /// <summary>
        /// col3_PL01_3 and col3_PL01_4 both resolve from column E, and col4_PL01_4 takes the next
        /// column, F.
        /// </summary>
        int col3_PL01_3 = HTKKFile.ColumnLettersToIndex("E");
        int col3_PL01_4 = HTKKFile.ColumnLettersToIndex("E");
        int col4_PL01_4 = HTKKFile.ColumnLettersToIndex("F");

        string declarationYear = "";
        string declarationPeriodType = "";

        List<string> pathDonGiaTinh = new List<string>();

        /// <summary>
        /// Both start null and stay null until assigned, so any read must come after they are set.
        /// </summary>
        HTKKHeaderInfo _HeaderInfo = null;
        HTKKPeriodInfo _PeriodInfo = null;
        /// <summary>
        /// The message file is named by a relative path, so where it is looked for depends on the
        /// directory the program resolves relative paths from.
        /// </summary>
        XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");

        /// <summary>
        /// This is the only public field in the class's fields, so code outside the class can read
        /// and change this map of string keys to lists of doubles.
        /// </summary>
        public Dictionary<string, List<double>> _dicMucThue = new Dictionary<string, List<double>>();

        /// <summary>
        /// All six cells sit in column B, on rows 6, 8, 10, 13, 15 and 17, which is also the column
        /// colB resolves.
        /// </summary>
        int[] HKD_CNKDNopThueKhoan = GeneralFunctions.ArrayCellId("B_6");
        int[] CNKDNopPs = GeneralFunctions.ArrayCellId("B_8");
        int[] TCCNKhaiNopThay = GeneralFunctions.ArrayCellId("B_10");
        int[] declaredPaymentCell = GeneralFunctions.ArrayCellId("B_13");
        int[] HKD_CNKD_NNXDDoanhThu = GeneralFunctions.ArrayCellId("B_15");
        int[] HKDChuyenDoiPpTinhThue = GeneralFunctions.ArrayCellId("B_17");

        int colB = HTKKFile.ColumnLettersToIndex("B");

        int[] TaxpayerNameCell = GeneralFunctions.ArrayCellId("F_46");
        int[] FirstDataLineCell = GeneralFunctions.ArrayCellId("G_48");
        int[] ct06 = GeneralFunctions.ArrayCellId("F_50");
        int[] TaxCodeCell = GeneralFunctions.ArrayCellId("F_52");
        int[] SecondDataLineCell = GeneralFunctions.ArrayCellId("F_63");
        int[] ct13a = GeneralFunctions.ArrayCellId("H_92");
        int[] PhoneCell = GeneralFunctions.ArrayCellId("E_94");
        int[] FaxCell = GeneralFunctions.ArrayCellId("J_94");
        int[] EmailCell = GeneralFunctions.ArrayCellId("Q_94");
        int[] ct17 = GeneralFunctions.ArrayCellId("J_96");
        int[] LastDataLineCell = GeneralFunctions.ArrayCellId("S_96");
        int[] ContactNameCell = GeneralFunctions.ArrayCellId("I_169");
        int[] ContactTaxCodeCell = GeneralFunctions.ArrayCellId("I_171");
        int[] AddressCell = GeneralFunctions.ArrayCellId("E_173");
        int[] ContactPhoneCell = GeneralFunctions.ArrayCellId("E_175");
        int[] ContactFaxCell = GeneralFunctions.ArrayCellId("J_175");
        int[] ContactEmailCell = GeneralFunctions.ArrayCellId("Q_175");
        /// <summary>
        /// These twelve cells form a grid: rows 212, 214, 216 and 218 carry the numbers 28 to 31,
        /// and columns L, P, T and X carry the letters A to D, so Cell30C is T_216.
        /// </summary>
        int[] Cell28A = GeneralFunctions.ArrayCellId("L_212");
        int[] Cell29A = GeneralFunctions.ArrayCellId("L_214");
        int[] Cell30A = GeneralFunctions.ArrayCellId("L_216");
        int[] Cell31A = GeneralFunctions.ArrayCellId("L_218");
        int[] Cell28B = GeneralFunctions.ArrayCellId("P_212");
        int[] Cell29B = GeneralFunctions.ArrayCellId("P_214");
        int[] Cell30B = GeneralFunctions.ArrayCellId("P_216");
        int[] Cell31B = GeneralFunctions.ArrayCellId("P_218");
        int[] Cell28C = GeneralFunctions.ArrayCellId("T_212");
        int[] Cell29C = GeneralFunctions.ArrayCellId("T_214");
        int[] Cell30C = GeneralFunctions.ArrayCellId("T_216");
        int[] Cell31C = GeneralFunctions.ArrayCellId("T_218");
        int[] Cell28D = GeneralFunctions.ArrayCellId("X_212");
        int[] Cell29D = GeneralFunctions.ArrayCellId("X_214");
        int[] Cell30D = GeneralFunctions.ArrayCellId("X_216");
        int[] Cell31D = GeneralFunctions.ArrayCellId("X_218");
        /// <summary>
        /// Each column index is resolved from its letters once, when the instance is created.
        /// </summary>
        int colTCKhaiThay = HTKKFile.ColumnLettersToIndex("AA");
        int colAB = HTKKFile.ColumnLettersToIndex("AB");
        int colAM = HTKKFile.ColumnLettersToIndex("AM");
        int colAC = HTKKFile.ColumnLettersToIndex("AC");
        int colAD = HTKKFile.ColumnLettersToIndex("AD");

        /// <summary>
        /// cellCoPhuLuc sits on row 36 of column AE, the same row number that rowTem36 holds.
        /// </summary>
        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AE_36");

        int rowTem36 = 36;

        /// <summary>
        /// Each path runs from the HSoThueDTu root down to one ct18 node. The first two end under
        /// CNKDChuaDangKyThue and the last two under CNKDKhongCoCMND_CCCD.
        /// </summary>
        string pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18b_tenQuocTich";
        string pathCt18c2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18c_2_noiCap_ten";
        string pathCt18d2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18d_2_noiCap_ten";
        string pathCt18e2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18e_2_noiCap_ten";

        /// <summary>
        /// colMaNhom uses column AE, the same column as cellCoPhuLuc, while the two formula columns
        /// for 28 to 31 sit in AG and AH and the PL01_4 variant sits in AK.
        /// </summary>
        int colCongThucCot28_31_b = HTKKFile.ColumnLettersToIndex("AG");
        int colCongThucCot28_31_d = HTKKFile.ColumnLettersToIndex("AH");
        int colMaNhom = HTKKFile.ColumnLettersToIndex("AE");
        int colCongThucCot28_31_b_PL01_4 = HTKKFile.ColumnLettersToIndex("AK");
    }
}
