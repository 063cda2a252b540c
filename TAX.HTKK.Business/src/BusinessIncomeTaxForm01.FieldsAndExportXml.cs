/*
 * Holds the form's grid cell positions, column indexes, formula text and XML paths, and adjusts a
 * declaration's XML and grid. ExportXML_0 reads the header flag and then either fills the former
 * code through a shared helper or swaps the current and former tax codes. It stores the outcome in
 * isToChuc and taxCode, which ExportXML_1 and ExportXML_2 later read to fill a Header/mst node, so
 * ExportXML_0 must run first on the same instance. TinhLaiThueSuatPL01_5 copies column F into
 * empty or zero cells of column J, and EnterCell_0 shows a popup note when the user enters one
 * identifier cell.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    {
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        private Dictionary<string, string> unitNames = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> envProtectionTaxMap = new Dictionary<string, string[]>();
        private Dictionary<string, string> environmentTaxNames = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();


        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> bvmtLookup = new Dictionary<string, string[]>();
        private Dictionary<string, string> mineralEnvironmentNames = new Dictionary<string, string>();
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        private List<HTKKDanhmuc.CatalogItem> environmentItems = new List<HTKKDanhmuc.CatalogItem>();
        private bool isNewCatalog = false;
        /// <summary>
        /// Works on the sheet at index 5 and its first table: for every table row whose column J is
        /// blank or "0", it copies the column F text into J, so J never stays empty when F has a
        /// value.
        /// </summary>
        public void TinhLaiThueSuatPL01_5(SheetView sViewPL, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // SheetInfos[5] is read before the null check, so a list with fewer than six
                // sheets throws here and the exception is only logged below.
                var sheetInfo = ToKhaiInfo.SheetInfos[5];
                if (sheetInfo == null) return;
                var colF = HTKKFile.ColumnLettersToIndex("F");
                var colJ = HTKKFile.ColumnLettersToIndex("J");
                var tableInfo = sheetInfo.Tables[0];

                /* Vòng lặp dành cho điền lại cột F vào cột J khi Tổng thuế BVMT phải nộp = 0 */

                var startRow = tableInfo.Location.DataLocationTemplateRowStart;

                // Row i of the table is sheet row startRow + i - 1; with startRow 10, i = 0 reads
                // sheet row index 9 and i = 2 reads index 11.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    var valJ = sViewPL.Cells[startRow + i - 1, colJ - 1].Text.Trim();
                    // Only empty text or exactly "0" counts as zero here; a formatted value such
                    // as "0,00" or "0.0" is left as it is.
                    if (string.IsNullOrEmpty(valJ) || valJ == "0")
                    {
                        var valColF = sViewPL.Cells[startRow + i - 1, colF - 1].Text.Trim();
                        // A blank F leaves J untouched rather than writing an empty string over
                        // it.
                        if(!string.IsNullOrEmpty(valColF))
                        {
                            sViewPL.Cells[startRow + i - 1, colJ - 1].Text = valColF;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed here, whereas the ExportXML methods log and
                // then rethrow.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public Dictionary<string, List<double>> _dicMucThue = new Dictionary<string, List<double>>();

        /// <summary>
        /// isToChuc and taxCode are set by ExportXML_0 and read by ExportXML_1 and ExportXML_2, so
        /// they carry state between those calls on one instance; taxCode starts as an empty string.
        /// </summary>
        private bool isToChuc = false;
        private string taxCode = "";
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                string sTen = "HSoKhaiThue/CTieuTKhaiChinh/Header/tccnkhainopthay";
                XmlNode nSTen = xmlNode.SelectSingleNode(sTen);
                // Returning here leaves isToChuc and taxCode at their previous values and also
                // skips the year check at the end.
                if (nSTen == null || string.IsNullOrEmpty(nSTen.InnerText)) return;
                string val2 = nSTen.InnerText.Trim();
                // The flag counts as set when ConvertToBool accepts the text or when the text is
                // exactly "1".
                if (ConvertHelpers.ConvertToBool(val2) || val2.Equals("1"))
                {
                    isToChuc = true;
                    GeneralFunctions.FillDataMstCu(xmlNode);
                }
                else
                {
                    // Otherwise the current code under NNT/mst and the former code under mst_cu
                    // are swapped, and the former code is kept in taxCode.
                    isToChuc = false;
                    System.Xml.XmlNode node2 = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst");
                    if (node2 == null || string.IsNullOrEmpty(node2.InnerText)) return;
                    string val = node2.InnerText.Trim();
                    var mstCu = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/mst_cu");
                    // A declaration without mst_cu keeps its current code.
                    string mstCu2 = mstCu != null ? mstCu.InnerText.Trim() : val;
                    // Example: NNT/mst "A" and mst_cu "B" become mst_cu "A" and NNT/mst "B", with
                    // taxCode "B"; without mst_cu, taxCode is "A" and NNT/mst is rewritten with
                    // "A".
                    taxCode = mstCu2;
                    if (mstCu != null)
                    {
                        mstCu.InnerText = val;
                    }

                    if (node2 != null)
                    {
                        node2.InnerText = mstCu2;
                    }
                }

                // The year is compared as text, so only a period year of exactly "2026" runs the
                // goods-code replacement on the ct2_ma nodes.
                if (PeriodInfo.Nam == "2026")
                {
                    var sMaHH = "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/CTietThueBVMT/ct2_ma";
                    GeneralFunctions.ReplaceMaHH(xmlNode, sMaHH);

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Exceptions are logged and then passed on, so the caller sees the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Writes the former code saved by ExportXML_0 into Header/mst, so that method
        /// must run first on the same instance.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // When ExportXML_0 found the flag set, Header/mst is left exactly as it came in.
                if (isToChuc)
                {

                }
                else
                {
                    // The path is relative to the node passed in, not to the document root as in
                    // ExportXML_0.
                    var mstQCU = xmlNode.SelectSingleNode("Header/mst");

                    if (mstQCU != null)
                    {
                        // If ExportXML_0 returned early on a fresh instance, isToChuc is still
                        // false and taxCode is still empty, so Header/mst is set to an empty
                        // string.
                        mstQCU.InnerText = taxCode;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rule as ExportXML_1: it depends on isToChuc and taxCode left by
        /// ExportXML_0.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // With the flag set nothing is written; otherwise Header/mst gets the same taxCode
                // as in ExportXML_1.
                if (isToChuc)
                {

                }
                else
                {
                    var mstHDon = xmlNode.SelectSingleNode("Header/mst");

                    if (mstHDon != null)
                    {
                        mstHDon.InnerText = taxCode;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Each ArrayCellId result is read with [1] as the row and [0] as the column, as
        /// EnterCell_0 uses ct07_SoDinhDanh to address Cells[row, col].
        /// </summary>
        int[] HKD_CNKDNopThueKhoan = GeneralFunctions.ArrayCellId("B_6");
        int[] CNKDNopPs = GeneralFunctions.ArrayCellId("B_8");
        int[] TCCNKhaiNopThay = GeneralFunctions.ArrayCellId("B_10");
        int[] declarationFilingCellPosition = GeneralFunctions.ArrayCellId("B_13");

        int[] contractorRevenueOption = GeneralFunctions.ArrayCellId("B_15");
        int[] HKDChuyenDoiPpTinhThue = GeneralFunctions.ArrayCellId("B_17");

        int colB = HTKKFile.ColumnLettersToIndex("B");

        int[] TypeSelectionCell = GeneralFunctions.ArrayCellId("F_46");
        int[] criterion05Cells = GeneralFunctions.ArrayCellId("G_48");
        int[] criterion06Cells = GeneralFunctions.ArrayCellId("F_50");
        int[] criterion07Cells = GeneralFunctions.ArrayCellId("F_52");
        int[] ct07_SoDinhDanh = GeneralFunctions.ArrayCellId("S_52");

        int[] criterion09Cells = GeneralFunctions.ArrayCellId("F_63");
        int[] criterion13aCells = GeneralFunctions.ArrayCellId("H_92");

        int[] criterion14Cells = GeneralFunctions.ArrayCellId("E_94");
        int[] criterion15Cells = GeneralFunctions.ArrayCellId("J_94");
        int[] criterion16Cells = GeneralFunctions.ArrayCellId("Q_94");
        int[] criterion17Cells = GeneralFunctions.ArrayCellId("J_96");
        int[] criterion17OneCells = GeneralFunctions.ArrayCellId("S_96");



        private String declarationYear = "";
        private String declarationPeriodType = "";

        List<string> pathDonGiaTinh = new List<string>();

        int[] SecondaryTypeCell = GeneralFunctions.ArrayCellId("I_169");
        int[] criterion23Cells = GeneralFunctions.ArrayCellId("I_171");

        int[] criterion24Cells = GeneralFunctions.ArrayCellId("E_173");
        int[] criterion25Cells = GeneralFunctions.ArrayCellId("E_175");

        int[] criterion26Cells = GeneralFunctions.ArrayCellId("J_175");
        int[] criterion27Cells = GeneralFunctions.ArrayCellId("Q_175");

        int[] cell28ACoordinates = GeneralFunctions.ArrayCellId("L_212");
        int[] cell29ACoordinates = GeneralFunctions.ArrayCellId("L_214");
        int[] cell30ACoordinates = GeneralFunctions.ArrayCellId("L_216");
        int[] cell31ACoordinates = GeneralFunctions.ArrayCellId("L_218");

        int[] cell28BCoordinates = GeneralFunctions.ArrayCellId("P_212");
        int[] cell29BCoordinates = GeneralFunctions.ArrayCellId("P_214");
        int[] cell30BCoordinates = GeneralFunctions.ArrayCellId("P_216");
        int[] cell31BCoordinates = GeneralFunctions.ArrayCellId("P_218");

        int[] cell28CCoordinates = GeneralFunctions.ArrayCellId("T_212");
        int[] cell29CCoordinates = GeneralFunctions.ArrayCellId("T_214");
        int[] cell30CCoordinates = GeneralFunctions.ArrayCellId("T_216");
        int[] cell31CCoordinates = GeneralFunctions.ArrayCellId("T_218");

        int[] cell28DCoordinates = GeneralFunctions.ArrayCellId("X_212");
        int[] cell29DCoordinates = GeneralFunctions.ArrayCellId("X_214");
        int[] cell30DCoordinates = GeneralFunctions.ArrayCellId("X_216");
        int[] cell31DCoordinates = GeneralFunctions.ArrayCellId("X_218");
        /// <summary>
        /// These three columns, AA, AB and AM, are stored as indexes from ColumnLettersToIndex, the
        /// same conversion TinhLaiThueSuatPL01_5 reduces by one before indexing cells.
        /// </summary>
        int colTCKhaiThay = HTKKFile.ColumnLettersToIndex("AA");
        int colAB = HTKKFile.ColumnLettersToIndex("AB");
        int colAM = HTKKFile.ColumnLettersToIndex("AM");

        /// <summary>
        /// Each criterion formula adds column R and column AD of one row; criteria 19 to 23 use
        /// rows 40 to 44 in order, and criteria 24 to 28 use rows 46 to 50.
        /// </summary>
        static string formulaCriterion19 = "R40+AD40";
        static string formulaCriterion20 = "R41+AD41";
        static string formulaCriterion21 = "R42+AD42";
        static string formulaCriterion22 = "R43+AD43";
        static string formulaCriterion23 = "R44+AD44";

        static string formulaCriterion24 = "R46+AD46";
        static string formulaCriterion25 = "R47+AD47";
        static string formulaCriterion26 = "R48+AD48";
        static string formulaCriterion27 = "R49+AD49";
        static string formulaCriterion28 = "R50+AD50";

        /// <summary>
        /// Criterion 29 uses row 52 and criterion 31 uses row 54; criteria 33 to 37 then use rows
        /// 57 to 61.
        /// </summary>
        static string formulaCriterion29 = "R52+AD52";
        static string formulaCriterion31 = "R54+AD54";

        static string formulaCriterion33 = "R57+AD57";
        static string formulaCriterion34 = "R58+AD58";
        static string formulaCriterion35 = "R59+AD59";
        static string formulaCriterion36 = "R60+AD60";
        static string formulaCriterion37 = "R61+AD61";

        /// <summary>
        /// The three cells AC_48, AD_48 and AE_48 sit side by side on row 48.
        /// </summary>
        int[] cellPhuLuc01_3 = GeneralFunctions.ArrayCellId("AC_48");
        int[] cellPhuLuc01_4 = GeneralFunctions.ArrayCellId("AD_48");
        int[] cellPhuLuc01_5 = GeneralFunctions.ArrayCellId("AE_48");

        /// <summary>
        /// The variants for _PL01_3, _PL01_4 and _PL01_5 resolve to the same letters: E for the "3"
        /// columns and F for the "4" columns.
        /// </summary>
        int col3_PL01_3 = HTKKFile.ColumnLettersToIndex("E");
        int col3_PL01_4 = HTKKFile.ColumnLettersToIndex("E");
        int col4_PL01_4 = HTKKFile.ColumnLettersToIndex("F");

        int col3_PL01_5 = HTKKFile.ColumnLettersToIndex("E");
        int col4_PL01_5 = HTKKFile.ColumnLettersToIndex("F");

        int colAC = HTKKFile.ColumnLettersToIndex("AC");
        int colAD = HTKKFile.ColumnLettersToIndex("AD");

        int[] cellCoPhuLuc = GeneralFunctions.ArrayCellId("AE_36");
        /// <summary>
        /// rowTem36 repeats, as a plain integer, the row number in the AE_36 cell id above.
        /// </summary>
        int rowTem36 = 36;

        /// <summary>
        /// These paths start at HSoThueDTu, one level above the HSoKhaiThue paths in ExportXML_0,
        /// so they resolve only from a node that contains HSoThueDTu as a child.
        /// </summary>
        string pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18b_tenQuocTich";
        string pathCt18c2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct18c_2_noiCap_ten";

        string pathCt18d2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18d_2_noiCap_ten";
        string pathCt18e2 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct18e_2_noiCap_ten";

        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKPeriodInfo _PeriodInfo = null;
        /// <summary>
        /// This instance is built once per form object; EnterCell_0 builds its own XMLMessage from
        /// the same file on each call.
        /// </summary>
        XMLMessage _xmlMessage = new XMLMessage("../Project/Message.xml");

        /// <summary>
        /// AG and AH hold the b and d formula columns for rows 28 to 31, and AE holds the group
        /// code.
        /// </summary>
        int colCongThucCot28_31_b = HTKKFile.ColumnLettersToIndex("AG");
        int colCongThucCot28_31_d = HTKKFile.ColumnLettersToIndex("AH");
        int colMaNhom = HTKKFile.ColumnLettersToIndex("AE");


        /// <summary>
        /// AK and AL are the matching b formula columns used for the _PL01_4 and _PL01_5 variants.
        /// </summary>
        int colCongThucCot28_31_b_PL01_4 = HTKKFile.ColumnLettersToIndex("AK");
        int colCongThucCot28_31_b_PL01_5 = HTKKFile.ColumnLettersToIndex("AL");

        /// <summary>
        /// Runs when the user enters a cell: the note on the ct07_SoDinhDanh cell is cleared first,
        /// then shown again only when the entered cell is that one.
        /// </summary>
        public void EnterCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            XMLMessage messages = new XMLMessage("../Project/Message.xml");

            // Clearing on every entry removes the note as soon as the user moves to any other
            // cell.
            winFpSpread.Sheets[0].Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Note = "";
            // iRow and iCol are one more than the stored indexes, so an array holding column c and
            // row r matches iCol c + 1 and iRow r + 1.
            if (iRow == ct07_SoDinhDanh[1] + 1 && iCol == ct07_SoDinhDanh[0] + 1)
            {
                // The style is set before the text so that message 0655 appears as a sticky popup
                // note.
                winFpSpread.Sheets[0].Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].NoteStyle = FarPoint.Win.Spread.NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[ct07_SoDinhDanh[1], ct07_SoDinhDanh[0]].Note = messages.GetMessage("0655");
            }
        }
    }
}
