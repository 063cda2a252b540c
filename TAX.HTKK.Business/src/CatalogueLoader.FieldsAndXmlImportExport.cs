/*
 * Holds the catalogue state of CatalogueLoader and the sheet handlers that use it. These handlers
 * clear summary cells, fill derived text after an XML import, swap catalogue codes and ids in XML,
 * read a unit price and check entered prices. The list _dmKSData is the shared lookup: getDonGia
 * and validateTaiNguyen match items by ma, while convertMa2Id and convertId2Ma swap between ma and
 * id, and use EnvTaxCatalogData instead for any type other than 1. Those conversions change the
 * XML only when IsNewCatalog is true and the period's dicVar holds the key IS_DM_MOI;
 * StartImportXML_0 turns codes into ids and ExportXML_0 turns ids back into codes. Failures are
 * logged through HTKKFile.Log; ClearData_1 stops there, and the other methods rethrow.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using HTKKDanhmuc;



namespace TAX.HTKK.Business
{
    public partial class CatalogueLoader
    {
        private Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        private Dictionary<string, string> UnitNames = new Dictionary<string, string>();
        private Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> EnvTaxRates = new Dictionary<string, string[]>();
        private Dictionary<string, string> EnvTaxRatesTemp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        /// <summary>
        /// FinishImportXML looks this map up with the trimmed text of G18 on the second sheet; a
        /// value with more than three entries supplies three of them to column U.
        /// </summary>
        private Dictionary<string, string[]> dicDMNhomNganhNgheKD = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMNhomNganhNgheKDTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMThueDB = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMThueDBTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> EnvMineralCatalog = new Dictionary<string, string[]>();
        private Dictionary<string, string> EnvMineralCatalogTemp = new Dictionary<string, string>();

        /// <summary>
        /// Catalogue items searched by ma in getDonGia and validateTaiNguyen, and by id or ma in
        /// the conversions. When this list is null or empty, getDonGia returns 0, the conversions
        /// leave the XML alone and validateTaiNguyen only clears the old marker.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> _dmKSData = new List<HTKKDanhmuc.CatalogItem>();
        /// <summary>
        /// Searched instead of _dmKSData when a conversion gets a type other than 1. The
        /// conversions still do nothing while _dmKSData is empty, whatever this list holds.
        /// </summary>
        private List<HTKKDanhmuc.CatalogItem> EnvTaxCatalogData = new List<HTKKDanhmuc.CatalogItem>();

        /// <summary>
        /// Gate for both conversions: while it is false, convertMa2Id and convertId2Ma return at
        /// once and the XML keeps the values it already had.
        /// </summary>
        private bool IsNewCatalog = false;
        private string TaxYear = "";
        private string DeclarationPeriodType = "";

        /// <summary>
        /// Cell id arrays are built once per instance by GeneralFunctions.ArrayCellId. The b set
        /// uses the P prefix and the d set the X prefix, with the same numbers from 92 to 100 in
        /// steps of two.
        /// </summary>
        int[] col30b = GeneralFunctions.ArrayCellId("P_92");
        int[] col31b = GeneralFunctions.ArrayCellId("P_94");
        int[] col32b = GeneralFunctions.ArrayCellId("P_96");
        int[] col33b = GeneralFunctions.ArrayCellId("P_98");
        int[] col34b = GeneralFunctions.ArrayCellId("P_100");

        int[] col30d = GeneralFunctions.ArrayCellId("X_92");
        int[] col31d = GeneralFunctions.ArrayCellId("X_94");
        int[] col32d = GeneralFunctions.ArrayCellId("X_96");
        int[] col33d = GeneralFunctions.ArrayCellId("X_98");
        int[] col34d = GeneralFunctions.ArrayCellId("X_100");
        private List<string> pathDonGiaTinh = new List<string>();


        #region Xóa
        /// <summary>
        /// Resets eleven summary cells on the first sheet to 0, finding each one by its XML path
        /// among the first sheet's static cells. If a path is absent, Find returns null and the
        /// next access throws. The catch only logs, so cells later in the order keep their old
        /// formula and value.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                //Sheet Chỉ tiêu

                string pathTong11 = "PLuc_01_1_BK_CNKD/ct19";
                string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
                string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
                string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
                string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
                string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
                string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
                string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
                string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
                string path34b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueGTGTPhatSinh/ct34";
                string path34d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/ThueTNCNPhatSinh/ct34";
                string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";


                var cell16 = ToKhaiInfo.SheetInfos[1].StaticCells.Find(cell => cell.Path.Equals(pathTong11));

                var cell30a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path30a));
                var cell30c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path30c));
                var cell31a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path31a));
                var cell31c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path31c));
                var cell32a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path32a));
                var cell32c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path32c));
                var cell33a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path33a));
                var cell33c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path33c));
                var cell34b = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path34b));
                var cell34d = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(path34d));
                var cell35 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathTK35));

                // Template indices are 1-based and the spread's Cells indexer is 0-based, so one
                // is taken off both. Each formula is cleared before the value is written, so the 0
                // written below is not replaced by a recomputed result.
                winFpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell34b.CellTemplate.RowIndex - 1, cell34b.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell34d.CellTemplate.RowIndex - 1, cell34d.CellTemplate.ColIndex - 1].Formula = "";
                winFpSpread.Sheets[0].Cells[cell35.CellTemplate.RowIndex - 1, cell35.CellTemplate.ColIndex - 1].Formula = "";

                winFpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell35.CellTemplate.RowIndex - 1, cell35.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell34b.CellTemplate.RowIndex - 1, cell34b.CellTemplate.ColIndex - 1].Value = 0;
                winFpSpread.Sheets[0].Cells[cell34d.CellTemplate.RowIndex - 1, cell34d.CellTemplate.ColIndex - 1].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Import XML
        /// <summary>
        /// Fills derived text after an XML import. It writes three cells in column U of the second
        /// sheet from the business group catalogue, and sets the province, district and ward names
        /// on the first sheet from their codes.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];

                int colXacDinh = HTKKFile.ColumnLettersToIndex("G");

                int colTKhai = HTKKFile.ColumnLettersToIndex("U");
                int colTTin = HTKKFile.ColumnLettersToIndex("N");
                int colNNKD = HTKKFile.ColumnLettersToIndex("O");

                int colTMaTinh = HTKKFile.ColumnLettersToIndex("H");

                int colPMaTinh = HTKKFile.ColumnLettersToIndex("K");
                int colPTenTinh = HTKKFile.ColumnLettersToIndex("M");
                int colPMaHuyen = HTKKFile.ColumnLettersToIndex("N");
                int colPTenHuyen = HTKKFile.ColumnLettersToIndex("O");
                int colPMaXa = HTKKFile.ColumnLettersToIndex("P");
                int colPTenXa = HTKKFile.ColumnLettersToIndex("R");

                int colTCaNhanTenTinh = HTKKFile.ColumnLettersToIndex("T");
                int colTCaNhanTenHuyen = HTKKFile.ColumnLettersToIndex("U");
                int colTCaNhanTenXa = HTKKFile.ColumnLettersToIndex("V");

                // Row 17 together with the column index minus one addresses G18 in 0-based form.
                // The indexer throws KeyNotFoundException when the trimmed text is not a key; that
                // exception is logged and rethrown, so the place names below are then left
                // unfilled.
                string[] arr = dicDMNhomNganhNgheKD[sheet.Cells[17, colXacDinh - 1].Text.Trim()];
                // At least four entries are needed because arr[3] is read, and arr[1] is never
                // copied. For example, an array of four strings puts entries 0, 2 and 3 into U18,
                // U19 and U20.
                if (arr.Length > 3)
                {
                    sheet.Cells[17, colTKhai - 1].Text = arr[0];
                    sheet.Cells[18, colTKhai - 1].Text = arr[2];
                    sheet.Cells[19, colTKhai - 1].Text = arr[3];                    
                }

                //Gán lại tên tỉnh, huyện, xã
                HTKKCMCCellInfo cellPTenTinh, cellPMaTinh, cellPTenHuyen, cellPMaHuyen, cellPTenXa, cellPMaXa;
                // Static cells without a Path are skipped by the null check instead of throwing
                // inside Find.
                cellPMaTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.1_ma"));
                cellPTenTinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.1_ten"));
                // A name is rewritten only when both cells of the pair are found and the code is
                // not empty.
                if (cellPMaTinh != null && cellPTenTinh != null && !HTKKFormater.isNullString(cellPMaTinh.Value))
                {
                    String tenTinh = "";
                    // When the code is not in dicTinhTP, TryGetValue sets tenTinh to null, so the
                    // name cell is cleared and does not keep its earlier text; the district and
                    // ward blocks below behave the same way.
                    HTKKWinDictionaryDiaDanh.dicTinhTP.TryGetValue(cellPMaTinh.Value, out tenTinh);
                    winFpSpread.Sheets[0].Cells[cellPTenTinh.CellTemplate.RowIndex - 1, cellPTenTinh.CellTemplate.ColIndex - 1].Value = tenTinh;
                }

                cellPMaHuyen = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.2_ma"));
                cellPTenHuyen = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.2_ten"));
                if (cellPMaHuyen != null && cellPTenHuyen != null && !HTKKFormater.isNullString(cellPMaHuyen.Value))
                {
                    String tenQuanHuyen = "";
                    HTKKWinDictionaryDiaDanh.dicQuanHuyen.TryGetValue(cellPMaHuyen.Value, out tenQuanHuyen);
                    winFpSpread.Sheets[0].Cells[cellPTenHuyen.CellTemplate.RowIndex - 1, cellPTenHuyen.CellTemplate.ColIndex - 1].Value = tenQuanHuyen;
                }

                cellPMaXa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.3_ma"));
                cellPTenXa = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10/ct10.3_ten"));
                if (cellPMaXa != null && cellPTenXa != null && !HTKKFormater.isNullString(cellPMaXa.Value))
                {
                    String tenPhuong = "";
                    HTKKWinDictionaryDiaDanh.dicPhuongXa.TryGetValue(cellPMaXa.Value, out tenPhuong);
                    winFpSpread.Sheets[0].Cells[cellPTenXa.CellTemplate.RowIndex - 1, cellPTenXa.CellTemplate.ColIndex - 1].Value = tenPhuong;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        /// <summary>
        /// Returns the cqtgia of the first catalogue item whose ma equals the given code. It
        /// returns 0 when the code is empty, the catalogue is empty, no item matches, or the price
        /// does not convert to a positive number through ToNumber. For example, a price text of 0
        /// yields 0, the same as a missing item.
        /// </summary>
        public double getDonGia(string ma)
        {
            double donGia = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    HTKKDanhmuc.CatalogItem donGiaItem = _dmKSData.Find(x => x.ma.Equals(ma));
                    if (donGiaItem != null)
                    {
                        if (donGiaItem.cqtgia.ToNumber(".") > 0)
                        {
                            donGia = donGiaItem.cqtgia.ToNumber(".").ConvertToDouble1();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return donGia;
        }

        #region Load danh muc moi
        /// <summary>
        /// Replaces the text of every node that path selects under xmlNode, read as a catalogue id,
        /// with that item's ma. Type 1 searches _dmKSData and any other type searches
        /// EnvTaxCatalogData. Nodes with empty text, or with an id not found in the chosen list,
        /// are left as they are.
        /// </summary>
        public void convertId2Ma(System.Xml.XmlNode xmlNode, String path, int type)
        {
            try
            {
                if (!IsNewCatalog)
                    return;

                if (xmlNode == null)
                    return;
                XmlNodeList xmlNodeList = null;

                // path is an XPath relative to xmlNode, and the callers here pass paths that begin
                // at HSoKhaiThue.
                xmlNodeList = xmlNode.SelectNodes(path);

                if (xmlNodeList != null && xmlNodeList.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    foreach (XmlNode xmlNodeTmp in xmlNodeList)
                    {
                        HTKKDanhmuc.CatalogItem dm = null;

                        String id = xmlNodeTmp.InnerText;

                        if (!HTKKFormater.isNullString(id))
                        {
                            dm = _dmKSData.Find(x => x.id.Equals(id));

                            if (type == 1)
                            {
                                dm = _dmKSData.Find(x => x.id.Equals(id));
                            }
                            else
                            {
                                dm = EnvTaxCatalogData.Find(x => x.id.Equals(id));
                            }

                            if (dm != null)
                                xmlNodeTmp.InnerText = dm.ma;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reverses convertId2Ma: the text of each selected node is taken as a code and replaced
        /// with the id of the first item carrying that ma. The search uses _dmKSData for type 1 and
        /// EnvTaxCatalogData otherwise.
        /// </summary>
        public void convertMa2Id(System.Xml.XmlNode xmlNode, String path, HTKKPeriodInfo PeriodInfo, int type)
        {
            try
            {
                if (!IsNewCatalog)
                    return;

                if (xmlNode == null)
                    return;

                XmlNodeList xmlNodeList = null;

                xmlNodeList = xmlNode.SelectNodes(path);

                if (xmlNodeList != null && xmlNodeList.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    foreach (XmlNode xmlNodeTmp in xmlNodeList)
                    {
                        List<HTKKDanhmuc.CatalogItem> dmList = null;

                        String maKhoangSan = xmlNodeTmp.InnerText;

                        // Both slots start empty, so the checks at the end leave the node
                        // untouched when nothing matches.
                        String[] arrId = new String[2];
                        arrId[0] = "";
                        arrId[1] = "";
                        if (!HTKKFormater.isNullString(maKhoangSan))
                        {
                            if (type == 1)
                            {
                                // FindAll can return several items that share a code, but only the
                                // first one's id is used. If that id is empty, arrId[0] stays
                                // empty and the node keeps its code.
                                dmList = _dmKSData.FindAll(x => x.ma.Equals(maKhoangSan));
                            }
                            else
                            {
                                dmList = EnvTaxCatalogData.FindAll(x => x.ma.Equals(maKhoangSan));

                            }

                            if (dmList != null && dmList.Count > 0)
                            {
                                if (!HTKKFormater.isNullString(dmList[0].id))
                                    arrId[0] = dmList[0].id;
                            }
                        }

                        // arrId[1] is checked first, so a value placed there wins over the first
                        // matching id in arrId[0]; when neither holds a value the node keeps its
                        // code.
                        if (!HTKKFormater.isNullString(arrId[1]))
                            xmlNodeTmp.InnerText = arrId[1];
                        else if (!HTKKFormater.isNullString(arrId[0])) xmlNodeTmp.InnerText = arrId[0];
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        #region Các Event Offline
        /// <summary>
        /// Before an import, converts the ct2_ma codes in CTietThueTaiNguyen rows (type 1,
        /// _dmKSData) and in CTietPhiBVMT rows (type 2, EnvTaxCatalogData) into catalogue ids. Only
        /// the presence of the IS_DM_MOI key matters, not its value, and IsNewCatalog must also be
        /// true for anything to change.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // dicVar is checked for null and for emptiness before ContainsKey, so a period
                // with no variables skips the conversion and does not throw.
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/CTietThueTaiNguyen/ct2_ma", PeriodInfo, 1);
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/PhiBVMT/CTietPhiBVMT/ct2_ma", PeriodInfo, 2);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Converts the same two ct2_ma node sets from ids back to codes, with the same mapping
        /// from type to list and the same IS_DM_MOI and IsNewCatalog gates.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // This mirrors StartImportXML_0, so XML taken in as codes goes back out as
                // codes.
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/CTietThueTaiNguyen/ct2_ma", 1);
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/PhiBVMT/CTietPhiBVMT/ct2_ma", 2);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles an edit on the first sheet, and checks only a change in column Q. The code in
        /// column AB picks the catalogue item. The amount in Q is compared with that item's cqtgia
        /// when it is positive, otherwise with its giatoithieu; a lower amount marks Q pink with
        /// message E_35 or E_34 respectively.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    var valColMa = GeneralFunctions.GetValueCustom(sheet, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");

                    String valQ = GeneralFunctions.GetValueCustom(sheet, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");

                    // The old marker is removed before any check, so a corrected value clears it.
                    // Row and column are 0-based here, while GetValueCustom above receives iRow
                    // and the column index unchanged.
                    HTKKFile.RemoveValidate(sheet, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);

                    // A zero amount, an empty code or an empty catalogue skips every check and
                    // leaves Q unmarked; a code with no matching item does the same.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && valQ.ToNumber(".") != 0)
                    {
                        bool check = true;
                        HTKKDanhmuc.CatalogItem donGiaItem = _dmKSData.Find(x => x.ma.Equals(valColMa));
                        if (donGiaItem != null)
                        {
                            // Example: cqtgia 1000 with Q 800 gives E_35. With cqtgia 0,
                            // giatoithieu 500 and Q 400 the result is E_34, while Q 600 in that
                            // case is not marked.
                            if (donGiaItem.cqtgia.ToNumber(".") > 0)
                            {
                                check = false;
                                if (valQ.ToNumber(".") < donGiaItem.cqtgia.ToNumber("."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_35")), 0);
                                }
                            }
                            // check stays true only when cqtgia is not positive, so the two
                            // comparisons never both apply to one item.
                            if (check)
                            {
                                if (valQ.ToNumber(".") < donGiaItem.giatoithieu.ToNumber("."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_34")), 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Each formula adds column R and column AD of one row, from row 40 to row 61. Rows 45, 51,
        /// 53, 55 and 56 have no entry, and neither do Ct30 and Ct32.
        /// </summary>
        static string FormulaCt19 = "R40+AD40";
        static string FormulaCt20 = "R41+AD41";
        static string FormulaCt21 = "R42+AD42";
        static string FormulaCt22 = "R43+AD43";
        static string FormulaCt23 = "R44+AD44";
        static string FormulaCt24 = "R46+AD46";
        static string FormulaCt25 = "R47+AD47";
        static string FormulaCt26 = "R48+AD48";
        static string FormulaCt27 = "R49+AD49";
        static string FormulaCt28 = "R50+AD50";
        static string FormulaCt29 = "R52+AD52";
        static string FormulaCt31 = "R54+AD54";
        static string FormulaCt33 = "R57+AD57";
        static string FormulaCt34 = "R58+AD58";
        static string FormulaCt35 = "R59+AD59";
        static string FormulaCt36 = "R60+AD60";
        static string FormulaCt37 = "R61+AD61";
    }
}
