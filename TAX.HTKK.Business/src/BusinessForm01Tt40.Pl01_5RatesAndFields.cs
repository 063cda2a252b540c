using System;
using System.Collections.Generic;
using HTKKDanhmuc;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using Save = System.Windows.Forms.SaveFileDialog;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        //Hàm gán lại giá trị cột J PL01-5 bằng giá trị cột F khi cột J trống hoặc bằng 0
        public void TinhLaiThueSuatPL01_5(SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Any exception is logged and swallowed, so callers are never told of a failure. Cells
            // already rewritten before the failure keep their new text.
            try
            {
                // The appendix PL01-5 is expected at position 5 of SheetInfos. If the list is
                // shorter, the indexer throws, and the catch below logs it. A null entry just ends
                // the method without any change.
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[5];//PL 01-5
                if (sheet == null)
                    return;

                // idxH holds column F and idxAD holds column J, whatever their names suggest. Both
                // are subtracted by one before indexing, so the code treats ColumnLettersToIndex
                // as one-based.
                int idxH = HTKKFile.ColumnLettersToIndex("F");
                int idxAD = HTKKFile.ColumnLettersToIndex("J");

                HTKKCMCTableInfo t = sheet.Tables[0];
                // The template row start is also treated as one-based. For example, with rowStart
                // 10 the first data row is read from sheet row index 9, and the second from 10.
                int rowStart = t.Location.DataLocationTemplateRowStart;
                // The loop runs once for each entry in RowsValues, not once for each visible sheet
                // row. When there are no rows, nothing is touched.
                for (int i = 0; i < t.RowsValues.Count; i++)
                {
                    // The check uses the displayed Text, trimmed. Only an empty string or exactly
                    // "0" counts as missing. Text such as "0.00" or "0,0" is left alone.
                    string valAE = sViewPL.Cells[rowStart + i - 1, idxAD - 1].Text.Trim();
                    //Nếu giá trị ô cột J null(hoặc bằng 0) thì gán bằng cột F
                    if(string.IsNullOrEmpty(valAE) || valAE == "0")
                    {
                        string valH=sViewPL.Cells[rowStart + i - 1, idxH - 1].Text.Trim();
                        // When column F is also empty, column J is not overwritten, so it stays
                        // empty or "0".
                        if (!string.IsNullOrEmpty(valH))
                        {
                            // Assigning Text copies F's display string into J, not an underlying
                            // numeric value.
                            sViewPL.Cells[rowStart + i - 1, idxAD - 1].Text = valH;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Write log
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        //Mảng cách chỉ số theo chiều dọc, hàng ngang dùng cho đơn vị khoáng sản
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// These lookups are keyed by string. A repeated key would throw on Add, or overwrite when
        /// set through the indexer.
        /// </summary>
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        //Mảng cách chỉ số theo chiều dọc, hàng ngang dùng cho mặt hàng thuế bảo vệ MT
        private Dictionary<string, string[]> envTaxCategories = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        //Mảng cách chỉ số theo chiều dọc, hàng ngang dùng cho mặt hàng Tiêu thụ đặc biệt
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        //Mảng cách chỉ số theo chiều dọc, hàng ngang dùng cho còn xuất khẩu Khoáng sản và Bảo vệ MT
        private Dictionary<string, string[]> mineralEnvTaxCategories = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();

        //Mảng dữ liệu danh mục  dùng cho khoáng sản
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        //Mảng dữ liệu danh mục  dùng cho thuế bảo vệ MT
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        /// <summary>
        /// Starts false, so the older catalogue is assumed until something sets this.
        /// </summary>
        private bool _isDmMoi = false;

        // array cell index
        private int[] cellPhuLuc01_3 = GeneralFunctions.ArrayCellId("AC_48");
        /// <summary>
        /// Each entry is parsed from a "column_row" cell id. This one is column AD, row 48, next to
        /// the AC and AE entries for PL01-3 and PL01-5.
        /// </summary>
        private int[] cellPhuLuc01_4 = GeneralFunctions.ArrayCellId("AD_48");
        private int[] cellPhuLuc01_5 = GeneralFunctions.ArrayCellId("AE_48");

        // column index
        private int col3_PL01_3 = HTKKFile.ColumnLettersToIndex("E");
        /// <summary>
        /// Columns E and F are reused in PL01-3, PL01-4 and PL01-5. Changing one appendix layout
        /// needs only its own field changed.
        /// </summary>
        private int col3_PL01_4 = HTKKFile.ColumnLettersToIndex("E");
        private int col4_PL01_4 = HTKKFile.ColumnLettersToIndex("F");
        private int col3_PL01_5 = HTKKFile.ColumnLettersToIndex("E");
        private int col4_PL01_5 = HTKKFile.ColumnLettersToIndex("F");
        

        /// <summary>
        /// Empty until the period or year is known. Code reading these before then gets "" rather
        /// than null.
        /// </summary>
        private string taxYear = "";
        private string periodType = "";

        // Danh sách lưu các dòng có chọn thuộc "ĐGTT VT" và tìm kiếm trong đường dẫn "DonGiaTinh/ctieu/GiaTinhLePhiTruocBa/giaVanTai" đã tự động tính
        // \Program Files (x86)\TAX\ToKhaiDT\DonGiaTinh
        // Mục đích dùng danh sách này\ Khi xóa dòng thì kiểm tra xem "ĐGTT VT" đã tính thì những dòng ở dưới phải về null và tính lại, chưa tính thì k thay đổi gì
        private List<string> pathDonGiaTinh = new List<string>();

        #region Kiểm tra lỗi

        /// <summary>
        /// Header and period information stay null until assigned. Any use before that needs a null
        /// check.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKPeriodInfo _PeriodInfo = null;
        /// <summary>
        /// The message file path is relative, so it is resolved against the process working
        /// directory, not the assembly location.
        /// </summary>
        private XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");
        //Danh sách mức thuế
        public Dictionary<string, List<double>> _dicMucThue = new Dictionary<string, List<double>>();
        #endregion

        // Tờ khai 01 TT40 /TT278
        // HÀNG ĐÍCH DANH MÃ SỐ HKD, CÁ NHÂN KINH DOANH NỘP THUẾ THEO TỪNG LẦN PHÁT SINH

        // Cell tick chọn đối tượng HKD, CNKD phải nộp thể khoán
        private int[] HKD_CNKDNopThueKhoan = GeneralFunctions.ArrayCellId("B_6");

        // Cell tick chọn đối tượng HKD, CNKD trực tiếp kê khai, nộp thuế
        private int[] CNKDNopPs = GeneralFunctions.ArrayCellId("B_8");

        // Cell tick chọn đối tượng Tổ chức khai thay
        private int[] TCCNKhaiNopThay = GeneralFunctions.ArrayCellId("B_10");

        // Cell tick chọn đối tượng HKD, CNKD kê khai
        private int[] householdFilingCell = GeneralFunctions.ArrayCellId("B_13");

        // Cell tich chọn tab2 - phần II là NNXD theo doanh thu trừ
        private int[] householdRevenueCell = GeneralFunctions.ArrayCellId("B_15");

        // Cell tich chọn ct17 nếu là HKD chuyển đổi PPTT
        private int[] HKDChuyenDoiPpTinhThue = GeneralFunctions.ArrayCellId("B_17");

        // column index
        private int colB = HTKKFile.ColumnLettersToIndex("B");

        /// <summary>
        /// Tab 1- Phần I NNP thuế GTGT, TNCN trực tiếp theo tỷ lệ % trên doanh thu
        /// </summary>
        #region Tờ khai chính

        // F ct04
        private int[] item04Cell = GeneralFunctions.ArrayCellId("F_46");
        //G ct05
        private int[] taxpayerSectionStartCell = GeneralFunctions.ArrayCellId("G_48");
        //F ct06
        private int[] ct06 = GeneralFunctions.ArrayCellId("F_50");
        //F ct07
        private int[] taxCodeCell = GeneralFunctions.ArrayCellId("F_52");
        //F ct09
        private int[] taxpayerSectionFlagCell = GeneralFunctions.ArrayCellId("F_63");
        //H ct13a
        private int[] ct13a = GeneralFunctions.ArrayCellId("H_92");
        // ct14
        private int[] phoneCell = GeneralFunctions.ArrayCellId("E_94");
        // ct15
        private int[] faxCell = GeneralFunctions.ArrayCellId("J_94");
        // ct16
        private int[] emailCell = GeneralFunctions.ArrayCellId("Q_94");
        // ct17
        private int[] ct17 = GeneralFunctions.ArrayCellId("J_96");
        // ct17.1
        private int[] sectionEndCell = GeneralFunctions.ArrayCellId("S_96");

        #endregion

        /// <summary>
        /// Tab 1 - Phần II NNP theo doanh thu từ các hoạt động XD, lắp đặt và hoạt động khác
        /// </summary>
        #region Tờ khai chính

        // ct22
        private int[] headerNameCell = GeneralFunctions.ArrayCellId("I_169");
        // ct23
        private int[] headerTaxCodeCell = GeneralFunctions.ArrayCellId("I_171");
        // ct24
        private int[] headerAddressCell = GeneralFunctions.ArrayCellId("E_173");
        // ct25
        private int[] headerPhoneCell = GeneralFunctions.ArrayCellId("E_175");
        // ct26
        private int[] headerFaxCell = GeneralFunctions.ArrayCellId("J_175");
        // ct27
        private int[] headerEmailCell = GeneralFunctions.ArrayCellId("Q_175");

        #endregion

        /// <summary>
        /// Tab 1 - Phần III Nộp thuế TNCN theo phương pháp thuế khoán và miễn giảm thuế TNCN
        /// </summary>
        #region Tờ khai chính

        // ct28a
        private int[] Cell28a = GeneralFunctions.ArrayCellId("L_212");
        //ct29a
        private int[] Cell29a = GeneralFunctions.ArrayCellId("L_214");
        //ct30a
        private int[] Cell30a = GeneralFunctions.ArrayCellId("L_216");
        //ct31a
        private int[] Cell31a = GeneralFunctions.ArrayCellId("L_218");

        //ct28b
        private int[] Cell28b = GeneralFunctions.ArrayCellId("P_212");
        //ct29b
        private int[] Cell29b = GeneralFunctions.ArrayCellId("P_214");
        //ct30b
        private int[] Cell30b = GeneralFunctions.ArrayCellId("P_216");
        //ct31b
        private int[] Cell31b = GeneralFunctions.ArrayCellId("P_218");

        //ct28c
        private int[] Cell28c = GeneralFunctions.ArrayCellId("T_212");
        //ct29c
        private int[] Cell29c = GeneralFunctions.ArrayCellId("T_214");
        //ct30c
        private int[] Cell30c = GeneralFunctions.ArrayCellId("T_216");
        //ct31c
        private int[] Cell31c = GeneralFunctions.ArrayCellId("T_218");

        //ct28d
        private int[] Cell28d = GeneralFunctions.ArrayCellId("X_212");
        //ct29d
        private int[] Cell29d = GeneralFunctions.ArrayCellId("X_214");
        //ct30d
        private int[] Cell30d = GeneralFunctions.ArrayCellId("X_216");
        //ct31d
        private int[] Cell31d = GeneralFunctions.ArrayCellId("X_218");

        #endregion

        // column Index
        private int colTCKhaiThay = HTKKFile.ColumnLettersToIndex("AA");
        /// <summary>
        /// AB and AM are the source columns that the formula columns AG and AH read from.
        /// </summary>
        private int colAB = HTKKFile.ColumnLettersToIndex("AB");
        private int colAM = HTKKFile.ColumnLettersToIndex("AM");

        /// <summary>
        /// Column AC holds the 29a values and column AD holds the 29b values.
        /// </summary>
        private int colAC = HTKKFile.ColumnLettersToIndex("AC"); // cột 29a
        private int colAD = HTKKFile.ColumnLettersToIndex("AD"); // cột 29b

        // Phụ lục (cột 34)
        // Có phụ lục bảng kê thu nhập (ô AE_36)
        private int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AE_36");

        // Dòng bảng kê thu nhập
        private int rowTem36 = 36;
        /// <summary>
        /// These XPath-style paths address the nationality and place-of-issue names inside the XML
        /// return. A renamed XML element must be changed here too.
        /// </summary>
        private string pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18b_tenQuocTich";
        private string pathCt18c2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18c_2_noiCap_ten";
        private string pathCt18d2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18d_2_noiCap_ten";
        private string pathCt18e2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18e_2_noiCap_ten";
        // TT96
        private int colCongThucCot28_31_b = HTKKFile.ColumnLettersToIndex("AG"); // Cột chứa công thức lấy cột AB 


        /// <summary>
        /// AH holds the formula that takes its value from column AM, and AE takes the group code
        /// from the catalogue.
        /// </summary>
        private int colCongThucCot28_31_d = HTKKFile.ColumnLettersToIndex("AH"); // Cột chứa công thức lấy cột AM
        private int colMaNhom = HTKKFile.ColumnLettersToIndex("AE"); // LẤY từ danh mục mã

        
        //TT86

        private int colCongThucCot28_31_b_PL01_4 = HTKKFile.ColumnLettersToIndex("AK"); // Cột chứa công thức lấy cột AC 

        /// <summary>
        /// For PL01-5 the formula column is AL, which reads column AE. For PL01-4 it is AK, which
        /// reads column AC.
        /// </summary>
        private int colCongThucCot28_31_b_PL01_5 = HTKKFile.ColumnLettersToIndex("AL"); // Cột chứa công thức lấy cột AE

        // Công thức các chỉ tiêu
        private static string fmlCt19 = "R40+AD40";
        /// <summary>
        /// Each indicator formula adds column R and column AD of one sheet row. For example,
        /// fmlCt20 adds R41 to AD41. The row numbers move with the template, so inserting a row
        /// above row 40 shifts every one of them.
        /// </summary>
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

    }
}
