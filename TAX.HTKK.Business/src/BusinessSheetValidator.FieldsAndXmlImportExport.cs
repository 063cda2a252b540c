/*
 * Holds per-instance catalog state and the sheet hooks for a tax declaration form: resetting
 * totals, starting and finishing XML import, exporting XML, and checking a unit price the user
 * enters. The catalogs _dmKSData and _dmBVMTData are shared by getDonGia, the two code converters
 * and validateTaiNguyen; when a list is empty or no item matches, these methods return 0, leave
 * the node as it is or set no mark. On import, StartImportXML_0 rewrites ct2_ma values from ma to
 * id, and FinishImportXML fills code columns on sheet 1 and place names on sheet 0 from what the
 * grid holds. On export, ExportXML_0 rewrites ids back to ma before filling the old tax code
 * fields. Most handlers log and rethrow, while ClearData_1 logs and stops.
 */
using FarPoint.Win.Spread;
using HTKKDanhmuc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        /// <summary>
        /// Each formula adds columns R and AD of one row. Row numbers do not follow the number in
        /// the name one-for-one: fmlCt23 uses row 44 but fmlCt24 uses row 46.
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
        /// Catalog lookup tables kept per instance; each starts empty.
        /// </summary>
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> envTaxRateTable = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();
        /// <summary>
        /// FinishImportXML reads this table by the trimmed text of a cell and copies parts of the
        /// value array only when it has at least four elements.
        /// </summary>
        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();
        private Dictionary<string, string[]> envMineralRateTable = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMKSBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Catalog items carrying id, ma, cqtgia and giatoithieu, searched linearly by getDonGia,
        /// the two converters and validateTaiNguyen; an empty list turns those lookups off.
        /// </summary>
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        /// <summary>
        /// False by default; while false, convertId2Ma and convertMa2Id return without touching the
        /// XML.
        /// </summary>
        private bool _isDmMoi = false;
        private string fiscalYear = "";
        private string periodType = "";
        /// <summary>
        /// Cell positions are resolved once per instance through GeneralFunctions.ArrayCellId; the
        /// col3xb set uses column P and the col3xd set uses column X, on rows 92 to 100 in steps of
        /// two.
        /// </summary>
        private int[] col30b = GeneralFunctions.ArrayCellId("P_92");
        private int[] col31b = GeneralFunctions.ArrayCellId("P_94");
        private int[] col32b = GeneralFunctions.ArrayCellId("P_96");
        private int[] col33b = GeneralFunctions.ArrayCellId("P_98");
        private int[] col34b = GeneralFunctions.ArrayCellId("P_100");
        private int[] col30d = GeneralFunctions.ArrayCellId("X_92");
        private int[] col31d = GeneralFunctions.ArrayCellId("X_94");
        private int[] col32d = GeneralFunctions.ArrayCellId("X_96");
        private int[] col33d = GeneralFunctions.ArrayCellId("X_98");
        private int[] col34d = GeneralFunctions.ArrayCellId("X_100");
        private List<string> pathDonGiaTinh = new List<string>();

        /// <summary>
        /// Resets eleven declaration cells on sheet 0 (ct30 to ct33 in their GTGT and TNCN
        /// variants, plus ct34b, ct34d and ct35) to zero. Each cell is located by its XML path in
        /// SheetInfos[0].StaticCells. CellTemplate row and column are 1-based, which is why each
        /// index has one subtracted for the 0-based Spread indexer. Although sv comes from sheet 1,
        /// every write goes through sv.FpSpread.Sheets[0].
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sv = winFpSpread.Sheets[1];

                string pathTong11 = "PLuc_01_1_BK_CNKD/ct19",
                    path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30",
                    path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30",
                    path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31",
                    path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31",
                    path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32",
                    path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32",
                    path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33",
                    path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33",
                    path34b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34",
                    path34d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueTNCNPhatSinh/ct34",
                    pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";

                HTKKCMCCellInfo ctNganHangThuC = ToKhaiInfo.SheetInfos[1].StaticCells.Find(cell => cell.Path.Equals(pathTong11));
                // Find returns null for a path the template lacks; the first dereference below
                // then throws, and the catch ends the reset part-way, so later cells keep their
                // old values.
                HTKKCMCCellInfo ct30a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path30a));
                HTKKCMCCellInfo ct30c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path30c));
                HTKKCMCCellInfo ct31a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path31a));
                HTKKCMCCellInfo ct31c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path31c));
                HTKKCMCCellInfo ct32a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path32a));
                HTKKCMCCellInfo ct32c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path32c));
                HTKKCMCCellInfo ct33a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path33a));
                HTKKCMCCellInfo ct33c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path33c));
                HTKKCMCCellInfo ct34b = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path34b));
                HTKKCMCCellInfo ct34d = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path34d));
                HTKKCMCCellInfo ct35 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathTK35));

                // Formulas are cleared before the values are set, so each cell ends up holding a
                // plain 0 rather than a computed result.
                sv.FpSpread.Sheets[0].Cells[ct30a.CellTemplate.RowIndex - 1, ct30a.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct30c.CellTemplate.RowIndex - 1, ct30c.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct31a.CellTemplate.RowIndex - 1, ct31a.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct31c.CellTemplate.RowIndex - 1, ct31c.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct32a.CellTemplate.RowIndex - 1, ct32a.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct32c.CellTemplate.RowIndex - 1, ct32c.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct33a.CellTemplate.RowIndex - 1, ct33a.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct33c.CellTemplate.RowIndex - 1, ct33c.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct34b.CellTemplate.RowIndex - 1, ct34b.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct34d.CellTemplate.RowIndex - 1, ct34d.CellTemplate.ColIndex - 1].Formula = "";
                sv.FpSpread.Sheets[0].Cells[ct35.CellTemplate.RowIndex - 1, ct35.CellTemplate.ColIndex - 1].Formula = "";

                sv.FpSpread.Sheets[0].Cells[ct30a.CellTemplate.RowIndex - 1, ct30a.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct30c.CellTemplate.RowIndex - 1, ct30c.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct31a.CellTemplate.RowIndex - 1, ct31a.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct31c.CellTemplate.RowIndex - 1, ct31c.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct32a.CellTemplate.RowIndex - 1, ct32a.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct32c.CellTemplate.RowIndex - 1, ct32c.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct33a.CellTemplate.RowIndex - 1, ct33a.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct33c.CellTemplate.RowIndex - 1, ct33c.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct34b.CellTemplate.RowIndex - 1, ct34b.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct35.CellTemplate.RowIndex - 1, ct35.CellTemplate.ColIndex - 1].Value = 0;
                sv.FpSpread.Sheets[0].Cells[ct34d.CellTemplate.RowIndex - 1, ct34d.CellTemplate.ColIndex - 1].Value = 0;
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a caller sees no failure here, unlike
                // the other handlers.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Derives display fields from imported codes. On sheet 1, the text in column G of row
        /// index 17 selects a catalog entry whose parts fill column U of rows 17 to 19. On sheet 0,
        /// three location codes under CT10 are turned into names. Any error is logged and rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sv = winFpSpread.Sheets[1];
                // Every use of these column numbers below subtracts one, so ColumnLettersToIndex
                // is treated here as giving a 1-based column.
                int colNhomNgheKDKK = HTKKFile.ColumnLettersToIndex("G"),
                    colNhomNgheKDKK_Ma = HTKKFile.ColumnLettersToIndex("U"),
                    colNhankyThue = HTKKFile.ColumnLettersToIndex("N"),
                    colNgayky = HTKKFile.ColumnLettersToIndex("O");
                int colBaoChiTruSo = HTKKFile.ColumnLettersToIndex("H"),
                    colBaoChiTruSoMa = HTKKFile.ColumnLettersToIndex("K"),
                    colTenKyKS = HTKKFile.ColumnLettersToIndex("M"),
                    colChucDanh = HTKKFile.ColumnLettersToIndex("N"),
                    colNgayKs = HTKKFile.ColumnLettersToIndex("O"),
                    colChiNhanhDs = HTKKFile.ColumnLettersToIndex("P"),
                    colThongBaoHHDT = HTKKFile.ColumnLettersToIndex("R"),
                    colUyNhiemDV = HTKKFile.ColumnLettersToIndex("T"),
                    colUyNhiemDVKT = HTKKFile.ColumnLettersToIndex("U"),
                    colSoUyNhiem = HTKKFile.ColumnLettersToIndex("V");
                // The dictionary indexer throws KeyNotFoundException for text that is not a key;
                // the catch then logs and rethrows, so no place names are filled either.
                string[] arrNgheKD = dicDMNhomNganhNgheKD[sv.Cells[17, colNhomNgheKDKK - 1].Text.Trim()];
                // Elements 0, 2 and 3 go to rows 17, 18 and 19, and element 1 is not copied. An
                // entry with three or fewer elements leaves column U as it was.
                if (arrNgheKD.Length > 3)
                {
                    sv.Cells[17, colNhomNgheKDKK_Ma - 1].Text = arrNgheKD[0];
                    sv.Cells[18, colNhomNgheKDKK_Ma - 1].Text = arrNgheKD[2];
                    sv.Cells[19, colNhomNgheKDKK_Ma - 1].Text = arrNgheKD[3];
                }
                //Mapping truong Ma dia danh sang ten
                HTKKCMCCellInfo ctMaTinhTPTso = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.1_ma"));
                HTKKCMCCellInfo ctTenTinhTPTso = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.1_ten"));

                if (ctMaTinhTPTso != null && ctTenTinhTPTso != null)
                {
                    if (!HTKKFormater.isNullString(ctMaTinhTPTso.Value))
                    {
                        string ten = "";
                        // If the code is not in dicTinhTP, TryGetValue sets ten to null, so the
                        // name cell is cleared instead of keeping an earlier name.
                        HTKKWinDictionaryDiaDanh.dicTinhTP.TryGetValue(ctMaTinhTPTso.Value, out ten);
                        winFpSpread.Sheets[0].Cells[ctTenTinhTPTso.CellTemplate.RowIndex - 1, ctTenTinhTPTso.CellTemplate.ColIndex - 1].Value = ten;
                    }
                }
                // Same mapping for the second level using dicQuanHuyen; the two locals are reused.
                ctMaTinhTPTso = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.2_ma"));
                ctTenTinhTPTso = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.2_ten"));
                if (ctMaTinhTPTso != null && ctTenTinhTPTso != null)
                {
                    if (!HTKKFormater.isNullString(ctMaTinhTPTso.Value))
                    {
                        string ten = "";
                        HTKKWinDictionaryDiaDanh.dicQuanHuyen.TryGetValue(ctMaTinhTPTso.Value, out ten);
                        winFpSpread.Sheets[0].Cells[ctTenTinhTPTso.CellTemplate.RowIndex - 1, ctTenTinhTPTso.CellTemplate.ColIndex - 1].Value = ten;
                    }
                }
                // Third level, using dicPhuongXa.
                ctMaTinhTPTso = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.3_ma"));
                ctTenTinhTPTso = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.3_ten"));
                if (ctMaTinhTPTso != null && ctTenTinhTPTso != null)
                {
                    if (!HTKKFormater.isNullString(ctMaTinhTPTso.Value))
                    {
                        string ten = "";
                        HTKKWinDictionaryDiaDanh.dicPhuongXa.TryGetValue(ctMaTinhTPTso.Value, out ten);
                        winFpSpread.Sheets[0].Cells[ctTenTinhTPTso.CellTemplate.RowIndex - 1, ctTenTinhTPTso.CellTemplate.ColIndex - 1].Value = ten;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the cqtgia of the first _dmKSData item whose ma equals the code. It returns 0
        /// when the code is empty, the catalog is empty, no item matches, or the price is not
        /// positive. For example, a cqtgia of "1500" gives 1500, while "0" or a negative value
        /// gives 0. Errors are logged and rethrown.
        /// </summary>
        public double getDonGia(string ma)
        {
            double gia = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    CatalogItem dmTSDien = _dmKSData.Find(e => e.ma == ma);
                    if (dmTSDien != null)
                    {
                        // This positive test is the same rule validateTaiNguyen uses to choose
                        // between cqtgia and giatoithieu.
                        if (ConvertHelpers.ToNumber(dmTSDien.cqtgia, ".") > 0)
                        {
                            gia = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(dmTSDien.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return gia;
        }

        /// <summary>
        /// Rewrites each node matched by the XPath path, relative to xmlNode, from a catalog id to
        /// its ma. Type 1 searches _dmKSData; any other type searches _dmBVMTData. Nothing is done
        /// when _isDmMoi is false, xmlNode is null, no node matches, or _dmKSData is empty, and
        /// that last check applies even for type 2.
        /// </summary>
        public void convertId2Ma(XmlNode xmlNode, string path, int type)
        {
            try
            {
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                XmlNodeList listtChiSoCu = null;
                listtChiSoCu = xmlNode.SelectNodes(path);
                if (listtChiSoCu != null && listtChiSoCu.Count > 0)
                {
                    if (_dmKSData != null && _dmKSData.Count > 0)
                    {
                        foreach (XmlNode node in listtChiSoCu)
                        {
                            CatalogItem dmChiSoTN;
                            string idTN = node.InnerText;
                            if (!HTKKFormater.isNullString(idTN))
                            {
                                dmChiSoTN = _dmKSData.Find(e => e.id == idTN);
                                if (type == 1)
                                {
                                    dmChiSoTN = _dmKSData.Find(e => e.id == idTN);
                                }
                                else
                                {
                                    dmChiSoTN = _dmBVMTData.Find(e => e.id == idTN);
                                }

                                // Find takes the first item with that id in list order; an id
                                // found in neither list, or a node with empty text, keeps its
                                // text.
                                if (dmChiSoTN != null)
                                    node.InnerText = dmChiSoTN.ma;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Inverse of convertId2Ma: each matched node's ma is replaced by the id of a catalog item
        /// with that ma, taken from _dmKSData for type 1 and from _dmBVMTData otherwise. The same
        /// guards apply, including the _dmKSData check for type 2.
        /// </summary>
        public void convertMa2Id(XmlNode xmlNode, string path, HTKKPeriodInfo PeriodInfo, int type)
        {
            try
            {
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                XmlNodeList listtChiSoCu = null;
                listtChiSoCu = xmlNode.SelectNodes(path);
                if (listtChiSoCu != null && listtChiSoCu.Count > 0)
                {
                    if (_dmKSData != null && _dmKSData.Count > 0)
                    {
                        foreach (XmlNode node in listtChiSoCu)
                        {
                            List<CatalogItem> dmChiSoTNs = null;
                            string maTN = node.InnerText;
                            string[] arrTSDien = new string[2];
                            if (!HTKKFormater.isNullString(maTN))
                            {
                                if (type == 1)
                                {
                                    // FindAll gathers every item with the code, but only the first
                                    // in list order is used; if two items share a ma, the earlier
                                    // one's id is written.
                                    dmChiSoTNs = _dmKSData.FindAll(e => (e.ma == maTN));
                                }
                                else
                                {
                                    dmChiSoTNs = _dmBVMTData.FindAll(e => e.ma == maTN);
                                }

                                if (dmChiSoTNs != null && dmChiSoTNs.Count > 0)
                                {
                                    // An item with an empty id is not stored, so the node keeps
                                    // its ma.
                                    if (!HTKKFormater.isNullString(dmChiSoTNs[0].id)) arrTSDien[0] = dmChiSoTNs[0].id;
                                }
                            }
                            // arrTSDien[1] takes precedence when set; otherwise the id in
                            // arrTSDien[0] replaces the text, and with neither set the node stays
                            // as it was.
                            if (!HTKKFormater.isNullString(arrTSDien[1])) node.InnerText = arrTSDien[1];
                            else if (!HTKKFormater.isNullString(arrTSDien[0])) node.InnerText = arrTSDien[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Import hook: when PeriodInfo.dicVar has the IS_DM_MOI key, ct2_ma codes under
        /// ThueTaiNguyen (type 1) and PhiBVMT (type 2) are turned from ma into id. Only the
        /// presence of the key is tested, not its value, and convertMa2Id still returns early
        /// unless _isDmMoi is true. The paths start at HSoKhaiThue, so xmlNode must be the element
        /// that contains it. A null or empty dicVar skips the conversion without error.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0)
                {
                    if (PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                    {
                        convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/CTietThueTaiNguyen/ct2_ma", PeriodInfo, 1);
                        convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/PhiBVMT/CTietPhiBVMT/ct2_ma", PeriodInfo, 2);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Export hook mirroring StartImportXML_0: under the same key test, the same two ct2_ma
        /// paths go from id back to ma. A file that is imported and then exported keeps its codes
        /// when both directions find their items.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0)
                {
                    if (PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                    {
                        convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/CTietThueTaiNguyen/ct2_ma", 1);
                        convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/PhiBVMT/CTietPhiBVMT/ct2_ma", 2);
                    }
                }

                #region [Du phong truong truong hop ko co MST cu]

                // Runs whether or not the key is present, after any code conversion.
                GeneralFunctions.FillDataMstCu(xmlNode);

                #endregion fill du phong ma so thue
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the unit price after an edit in column Q of sheet 0; edits in other columns are
        /// ignored. iRow and iCol are 1-based, as the minus one on each Spread call shows. The
        /// catalog item is found by the code in column AB of the same row. When its cqtgia is
        /// positive, the price must be at least cqtgia or error E_35 is shown; otherwise the price
        /// must be at least giatoithieu or E_34 is shown.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sv = winFpSpread.Sheets[0];
                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    string valColMa = GeneralFunctions.GetValueCustom(sv, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    string valColDonGia = GeneralFunctions.GetValueCustom(sv, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    // Any earlier mark on Q is removed first, so a corrected price clears its
                    // warning; the checks below add a mark back only when a rule still fails.
                    HTKKFile.RemoveValidate(sv, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    // A price of zero, an empty code or an empty catalog skips all checks and
                    // leaves the cell unmarked.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valColDonGia, ".") != 0)
                    {
                        // checkMin chooses the rule and becomes false once a positive cqtgia is
                        // found, so at most one message is set. Example: with cqtgia 1500, a price
                        // of 1200 gives E_35. With cqtgia 0 and giatoithieu 1000, a price of 900
                        // gives E_34, while 1000 passes.
                        bool checkMin = true;
                        CatalogItem dmChiSoTN = _dmKSData.Find(e => (e.ma == valColMa));
                        // A code not found in the catalog gives no mark.
                        if (dmChiSoTN != null)
                        {
                            if (ConvertHelpers.ToNumber(dmChiSoTN.cqtgia, ".") > 0)
                            {
                                checkMin = false;
                                if (ConvertHelpers.ToNumber(valColDonGia, ".") < ConvertHelpers.ToNumber(dmChiSoTN.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sv, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_35")), 0);
                                }
                            }

                            if (checkMin)
                            {
                                if (ConvertHelpers.ToNumber(valColDonGia, ".") < ConvertHelpers.ToNumber(dmChiSoTN.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sv, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sv, GeneralFunctions.ArrayCellId("E_34")), 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
