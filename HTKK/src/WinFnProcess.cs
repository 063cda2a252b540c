/*
 * Builds a declaration form's descriptor (HTKKCMCToKhaiInfo) from one menu XML node, derives its
 * export file name and XSD path, and fills its per-sheet list, then copies form, period and header
 * fields between the shared WinSettings objects and the TTinChung block in both directions.
 * GetToKhaiInfo reads the node's attributes and its Validity child, then calls GetFileNameToSave
 * and GetHTKKSheetInfos; the latter reads WinSettings.xmlMenuNode and keeps only sheets that
 * IsWorking finds in WinSettings.DicSheet. Both therefore need WinSettings.xmlMenuNode, DicSheet
 * and ToKhaiInfo set before GetToKhaiInfo runs. BindToKhaiInfoToTTinChung and
 * BindTTChungToToKhaiInfo are mirror copies over the same WinSettings state. Every method logs
 * exceptions through HTKKFile.Log, and only BindToKhaiInfoToTTinChung rethrows; the others return
 * what they built up to the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Xml;
using System.Data.SqlClient;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities;
using System.Xml.XPath;
namespace HTKK
{
    public partial class WinFnProcess
    {

        #region Tờ khai

        /// <summary>
        /// Hàm lấy thông tin tờ khai từ XmlNode
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="periodInfo"></param>
        public static HTKKCMCToKhaiInfo GetToKhaiInfo(XmlNode xmlNode, HTKKPeriodInfo periodInfo)
        {
            HTKKCMCToKhaiInfo toKhaiInfo = new HTKKCMCToKhaiInfo();
            try
            {
                toKhaiInfo = new HTKKCMCToKhaiInfo();

                XmlDocument xlmDoc = new XmlDocument();
                // The node is loaded into its own document, so the XPath "/Menu" below matches
                // only if this node itself is a Menu element; for any other element name the loop
                // never runs and only the four attributes read next are set.
                xlmDoc.LoadXml(xmlNode.OuterXml);

                // ID is required: a missing attribute throws here, the catch logs it, and the
                // caller gets a descriptor with every field still at its default.
                toKhaiInfo.MenuID = xmlNode.Attributes["ID"].Value;
                toKhaiInfo.ParentID = (xmlNode.Attributes["ParentID"] == null) ? "" : xmlNode.Attributes["ParentID"].Value;
                toKhaiInfo.SignNode = (xmlNode.Attributes["SignNode"] == null) ? "" : xmlNode.Attributes["SignNode"].Value;
                toKhaiInfo.NopTheoTinhCQT = (xmlNode.Attributes["NopTheoTinhCQT"] == null) ? "" : xmlNode.Attributes["NopTheoTinhCQT"].Value;

                XmlNodeList toKhaiNodes = xlmDoc.SelectNodes("/Menu");
                string _sSchema = string.Empty; //khởi tạo thông tin schema

                // "/Menu" matches at most the document root, so this loop body runs zero or one
                // time.
                foreach (XmlNode item in toKhaiNodes)
                {
                    string caption = item.Attributes["Caption"].Value;
                    toKhaiInfo.Caption = caption;

                    //Ghi ở như thế này khá dài dòng nhưng dễ đọc, dễ debug
                    string descCaption = item.Attributes["MoTaBieuMau"] == null ? "" : item.Attributes["MoTaBieuMau"].Value;
                    toKhaiInfo.MoTaBieuMau = descCaption;

                    string maFile = (item.Attributes["MaFile"] == null) ? "" : item.Attributes["MaFile"].Value;
                    toKhaiInfo.MaFile = maFile;

                    string maToKhai = item.Attributes["MaToKhai"] == null ? "" : item.Attributes["MaToKhai"].Value;
                    toKhaiInfo.MaToKhai = maToKhai;

                    toKhaiInfo.UseDate = item.Attributes["UseDate"] == null ? "" : item.Attributes["UseDate"].Value;
                    // KieuKHBS is written to the shared WinSettings.ToKhaiInfo as well, because
                    // GetHTKKSheetInfos, called at the end of this loop, reads it from there
                    // rather than from the object being built.
                    WinSettings.ToKhaiInfo.KieuKHBS = (toKhaiInfo.KieuKHBS = item.Attributes["KieuKHBS"] == null ? "" : item.Attributes["KieuKHBS"].Value);

                    if (!string.IsNullOrEmpty(periodInfo.VersionXML))
                        toKhaiInfo.VersionXML = periodInfo.VersionXML;

                    string versionXml = (item.Attributes["VersionXML"] == null) ? "" : item.Attributes["VersionXML"].Value;
                    toKhaiInfo.VersionXML = versionXml;

                    // Lưu lại version KBS
                    string versionKBSXml = (item.Attributes["VersionKHBS"] == null) ? "" : item.Attributes["VersionKHBS"].Value;
                    toKhaiInfo.VersionKBSXML = versionKBSXml;

                    string tenTKhai = item.Attributes["TenToKhai"] == null ? "" : item.Attributes["TenToKhai"].Value;
                    toKhaiInfo.TenToKhai = tenTKhai;

                    _sSchema = item.Attributes["XsdSchema"] == null ? string.Empty : item.Attributes["XsdSchema"].Value;

                    // Reassigning the variable does not affect the outer foreach, which already
                    // holds its enumerator over the earlier list.
                    toKhaiNodes = xlmDoc.SelectNodes("/Menu/Validity");

                    // With several Validity children the last one wins; with none, FolderName,
                    // StartDate and EndDate keep their previous values.
                    foreach (XmlNode item2 in toKhaiNodes)
                    {
                        toKhaiInfo.FolderName = item2.Attributes["FolderName"] == null ? "" : item2.Attributes["FolderName"].Value;
                        toKhaiInfo.StartDate = item2.Attributes["StartDate"] == null ? "" : item2.Attributes["StartDate"].Value;
                        toKhaiInfo.EndDate = item2.Attributes["EndDate"] == null ? "" : item2.Attributes["EndDate"].Value;
                    }

                    //Start Dữ liệu tờ khai
                    if (toKhaiInfo.MenuID != "100_1") // Tờ khai Thông báo phát hành vé
                    {
                        // Runs after MaFile is read above, which GetFileNameToSave puts into the
                        // name; MenuID "100_1" skips both the extension and the export file name.
                        toKhaiInfo.DataFileNameSaveExtend = GetDataFileNameExtend(periodInfo);
                        toKhaiInfo.FileNameExport = GetFileNameToSave(toKhaiInfo, periodInfo, WinSettings.HTKKHeaderInfo);
                    }

                    // Depends on FolderName from the Validity loop, so it must stay after that
                    // loop; an empty FolderName yields just INTERFACE_INI followed by a backslash.
                    toKhaiInfo.InterfaceIni = HTKKConfig.INTERFACE_INI + "\\" + toKhaiInfo.FolderName;

                    //dữ liệu dùng layout để bind ra EXCEL
                    toKhaiInfo.InterfaceTemplateExcel = GetInterfaceTemplateExcel(toKhaiInfo);

                    //dữ liệu dùng dữ liệu layout dùng để validate
                    toKhaiInfo.InterfaceTemplateValidate = GetInterfaceTemplateValidate(toKhaiInfo);

                    //dữ liệu dùng layout để bind ra XML
                    toKhaiInfo.InterfaceTemplateXml = GetInterfaceTemplateXml(toKhaiInfo);
                    // bind cho trường hợp KBS
                    toKhaiInfo.InterfaceTemplateKBSXml = GetInterfaceTemplateKBSXml(toKhaiInfo);
                    //End dữ liệu tờ khai

                    //Start bind các đường dẫn báo cáo cho tờ khai
                    toKhaiInfo.ReportTemplates = GetReportTemplatesExcel(toKhaiInfo);
                    //End bind các đường dẫn báo cáo cho tờ khai

                    // gán lại lá version hiện tại cho tờ khai
                    toKhaiInfo.Version = HTKKConfig.VERSION;

                    // The chosen versions are pushed into the shared period and form objects, so
                    // later code reading WinSettings sees this form's versions.
                    WinSettings.TTPeriodInfo.VersionXML = toKhaiInfo.VersionXML;

                    WinSettings.ToKhaiInfo.VersionXML = toKhaiInfo.VersionXML;

                    WinSettings.ToKhaiInfo.VersionKBSXML = toKhaiInfo.VersionKBSXML;

                    // The MenuID test is a substring search in the list, so "39" matches at index
                    // 6, and an empty MenuID also matches because IndexOf of an empty string
                    // returns 0. A "C" declaration, a listed menu, or an empty KieuKHBS selects
                    // the plain schema; all other cases select the KHBS schema.
                    if (periodInfo.LoaiToKhai.Equals("C") || "31;30;39;33;28;M2".IndexOf(WinSettings.MenuID) != -1 || toKhaiInfo.KieuKHBS == "")
                    {
                        // Dots are stripped from the version, so schema "X" with VersionXML
                        // "2.0.1" gives XMLSCHEMA + "\X_201.xsd"; an empty XsdSchema attribute
                        // gives an empty file name.
                        toKhaiInfo.XsdFileName = string.IsNullOrEmpty(_sSchema) ? string.Empty : string.Format("{0}\\{1}_{2}.xsd", HTKKConfig.XMLSCHEMA, _sSchema, toKhaiInfo.VersionXML.Replace(".", ""));
                    }
                    else
                    {
                        // Same layout with a KHBS_ prefix and the KHBS version, so schema "X" with
                        // VersionKBSXML "1.2" gives XMLSCHEMA + "\KHBS_X_12.xsd".
                        toKhaiInfo.XsdFileName = string.IsNullOrEmpty(_sSchema) ? string.Empty : string.Format("{0}\\KHBS_{1}_{2}.xsd", HTKKConfig.XMLSCHEMA, _sSchema, toKhaiInfo.VersionKBSXML.Replace(".", ""));
                    }
                    // Passes false for getTemplate and fills toKhaiInfo.SheetInfos from
                    // WinSettings.xmlMenuNode, not from the xmlNode argument.
                    GetHTKKSheetInfos(toKhaiInfo, false, periodInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return toKhaiInfo;
        }

        /// <summary>
        /// Hàm lấy sheet trong tờ khai
        /// </summary>
        /// <param name="toKhaiInfo"></param>
        /// <param name="getTemplate"></param>
        public static void GetHTKKSheetInfos(HTKKCMCToKhaiInfo toKhaiInfo, bool getTemplate, HTKKPeriodInfo periodInfo)
        {
            try
            {

                XmlNodeList xNodes = null;
                XmlDocument xlmDoc = new XmlDocument();
                // The sheet list comes from the shared menu node, so WinSettings.xmlMenuNode must
                // already point at the current form's menu.
                xlmDoc.LoadXml(WinSettings.xmlMenuNode.OuterXml);
                // GetElementsByTagName returns Sheet elements at any depth, in document order, and
                // that order fixes each entry's index in SheetInfos.
                xNodes = xlmDoc.GetElementsByTagName("Sheet");

                // Exactly one entry is appended per Sheet element, either an info or null, so
                // SheetInfos[i] always lines up with the i-th Sheet element. Entries are added to
                // whatever the list already holds, so a second call on the same object appends
                // another full set.
                for (int i = 0; i < xNodes.Count; i++)
                {
                    // A Sheet without a SheetName attribute throws here; the catch logs it and
                    // stops the loop, leaving SheetInfos shorter than the Sheet count.
                    if (WinFnProcess.IsWorking(xNodes[i].Attributes["SheetName"].Value))
                    {
                        HTKKCMCSheetInfo info;
                        // The direct path is taken when templates are requested or when
                        // TaiDuLieuRatLon on the shared form object is not "1"; otherwise the
                        // branches below pick the call by sheet position.
                        if (getTemplate || WinSettings.ToKhaiInfo.TaiDuLieuRatLon != "1")
                        {
                            info = GetHTKKSheetInfo(toKhaiInfo, xNodes, i, getTemplate, periodInfo);
                            toKhaiInfo.SheetInfos.Add(info);
                        }
                        else
                        {
                            info = null;
                            // Index 0 is the first Sheet element in document order.
                            if (i == 0) // Nếu là tabcontrol lấy dữ liệu luôn
                            {
                                info = GetHTKKSheetInfo(toKhaiInfo, xNodes, i, getTemplate, periodInfo);
                            }
                            else
                            {
                                // TH tờ khai bổ sung với cấu trình lồng nhau 
                                if (periodInfo.LoaiToKhai == "B" && WinSettings.ToKhaiInfo.KieuKHBS == "3" && i >= xNodes.Count - 2)
                                {
                                    info = GetHTKKSheetInfo(toKhaiInfo, xNodes, i, getTemplate, periodInfo);
                                }
                                else
                                    info = GetHTKKSheetInfo(toKhaiInfo, xNodes, i, getTemplate, periodInfo); ;
                            }
                            toKhaiInfo.SheetInfos.Add(info);
                        }
                    }
                    else
                    {
                        // A null placeholder keeps the index of later sheets in step with their
                        // Sheet elements, so callers must check for null before using an entry.
                        toKhaiInfo.SheetInfos.Add(null);
                    }
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm kiểm tra có đang làm việc vơí sheet
        /// </summary>
        /// <param name="sheetName"></param>
        /// <returns></returns>
        public static bool IsWorking(string sheetName)
        {
            // A sheet counts as in use exactly when its name is a key of WinSettings.DicSheet; the
            // stored value is not looked at.
            if (WinSettings.DicSheet.ContainsKey(sheetName))
                return true;
            else
                return false;
        }
        #endregion
        /// <summary>
        /// Copies service constants from HTKKConfig and fields from WinSettings.ToKhaiInfo,
        /// TTPeriodInfo and HTKKHeaderInfo into WinSettings.TTinChung. Failures are logged and
        /// rethrown, so callers see them, unlike the reverse copy below.
        /// </summary>
        public static void BindToKhaiInfoToTTinChung()
        {
            try
            {

                //Bind vào TTinChung
                WinSettings.TTinChung.maDVu = HTKKConfig.MA_DICH_VU;
                WinSettings.TTinChung.tenDVu = HTKKConfig.TEN_DICH_VU;
                WinSettings.TTinChung.pbanDVu = HTKKConfig.VERSION;
                WinSettings.TTinChung.ttinNhaCCapDVu = HTKKConfig.THONG_TIN_NHA_CUNG_CAP;
                WinSettings.TTinChung.maTKhai = WinSettings.ToKhaiInfo.MaToKhai;
                WinSettings.TTinChung.tenTKhai = WinSettings.ToKhaiInfo.TenToKhai;
                WinSettings.TTinChung.moTaBMau = WinSettings.ToKhaiInfo.MoTaBieuMau;
                // A "B" declaration records the KHBS version as the XML version, and every other
                // type records VersionXML.
                if (WinSettings.TTPeriodInfo.LoaiToKhai == "B")
                {
                    WinSettings.TTinChung.pbanTKhaiXML = WinSettings.ToKhaiInfo.VersionKBSXML;
                }
                else
                {
                    WinSettings.TTinChung.pbanTKhaiXML = WinSettings.ToKhaiInfo.VersionXML;
                }
                WinSettings.TTinChung.loaiTKhai = WinSettings.TTPeriodInfo.LoaiToKhai;
                WinSettings.TTinChung.soLan = WinSettings.TTPeriodInfo.SoLan;
                WinSettings.TTinChung.kieuKy = WinSettings.TTPeriodInfo.KieuKy;
                WinSettings.TTinChung.kyKKhai = WinSettings.TTPeriodInfo.kyKKhai;


                WinSettings.TTinChung.kyKKhaiTuNgay = WinSettings.TTPeriodInfo.TuNgay;
                WinSettings.TTinChung.kyKKhaiDenNgay = WinSettings.TTPeriodInfo.DenNgay;
                WinSettings.TTinChung.kyKKhaiTuThang = WinSettings.TTPeriodInfo.TuThang;
                WinSettings.TTinChung.kyKKhaiDenThang = WinSettings.TTPeriodInfo.DenThang;

                WinSettings.TTinChung.maCQTNoiNop = WinSettings.HTKKHeaderInfo.maCQTNoiNop;
                WinSettings.TTinChung.tenCQTNoiNop = WinSettings.HTKKHeaderInfo.tenCQTNoiNop;
                WinSettings.TTinChung.maCQTCapCuc = WinSettings.HTKKHeaderInfo.maCQTCapCuc;
                WinSettings.TTinChung.tenCQTCapCuc = WinSettings.HTKKHeaderInfo.tenCQTCapCuc;
                WinSettings.TTinChung.maDonViTinh = WinSettings.TTPeriodInfo.DonViTinhMa;
                WinSettings.TTinChung.tenDonViTinh = WinSettings.TTPeriodInfo.DonViTinhTen;
                WinSettings.TTinChung.ngay = WinSettings.TTPeriodInfo.Ngay;
                // The creation date is blanked and the signing date is set to today's date as
                // dd/MM/yyyy, whatever was stored before.
                WinSettings.TTinChung.ngayLapTKhai = "";
                WinSettings.TTinChung.nguoiKy = WinSettings.HTKKHeaderInfo.nguoiKy;
                WinSettings.TTinChung.ngayKy = DateTime.Now.ToString("dd/MM/yyyy");

                WinSettings.TTinChung.nganhNgheKD = WinSettings.HTKKHeaderInfo.nganhNgheKD;
                WinSettings.TTinChung.mst = WinSettings.HTKKHeaderInfo.mst;
                WinSettings.TTinChung.tenNNT = WinSettings.HTKKHeaderInfo.tenNNT;
                WinSettings.TTinChung.dchiNNT = WinSettings.HTKKHeaderInfo.dchiNNT;
                // phuongXa is cleared rather than copied from the header.
                WinSettings.TTinChung.phuongXa = "";
                WinSettings.TTinChung.maHuyenNNT = WinSettings.HTKKHeaderInfo.maHuyenNNT; ;

                WinSettings.TTinChung.tenXaPhuongNNT = WinSettings.HTKKHeaderInfo.tenXaPhuongNNT;
                WinSettings.TTinChung.maXaPhuongNNT = WinSettings.HTKKHeaderInfo.maXaPhuongNNT;

                WinSettings.TTinChung.maTinhNNT = WinSettings.HTKKHeaderInfo.maTinhNNT;
                WinSettings.TTinChung.tenTinhNNT = WinSettings.HTKKHeaderInfo.tenTinhNNT;
                WinSettings.TTinChung.dthoaiNNT = WinSettings.HTKKHeaderInfo.dthoaiNNT;
                WinSettings.TTinChung.faxNNT = WinSettings.HTKKHeaderInfo.faxNNT;
                WinSettings.TTinChung.emailNNT = WinSettings.HTKKHeaderInfo.emailNNT;
                WinSettings.TTinChung.mstDLyThue = WinSettings.HTKKHeaderInfo.mstDLyThue;

                WinSettings.TTinChung.tenDLyThue = WinSettings.HTKKHeaderInfo.tenDLyThue;
                WinSettings.TTinChung.dchiDLyThue = WinSettings.HTKKHeaderInfo.dchiDLyThue;

                WinSettings.TTinChung.maHuyenDLyThue = WinSettings.HTKKHeaderInfo.maHuyenDLyThue;
                WinSettings.TTinChung.tenHuyenDLyThue = WinSettings.HTKKHeaderInfo.tenHuyenDLyThue;
                WinSettings.TTinChung.tenXaPhuongDLyThue = WinSettings.HTKKHeaderInfo.tenXaPhuongDLyThue;
                WinSettings.TTinChung.maXaPhuongDlyThue = WinSettings.HTKKHeaderInfo.maXaPhuongDlyThue;


                // Menus "73" and "56" get two extra district and province assignments here;
                // maTinhDLyThue is assigned again a few lines below for every menu.
                List<String> listToKhaiSo73 = new List<string>() { "73", "56" };
                if (listToKhaiSo73.Contains(WinSettings.MenuID))
                {
                    WinSettings.TTinChung.maHuyenDLyThue = WinSettings.HTKKHeaderInfo.maHuyenDLyThue;
                    WinSettings.TTinChung.maTinhDLyThue = WinSettings.HTKKHeaderInfo.tenTinhDLyThue;
                }
                // These provincial agent fields are copied for every MenuID, whether or not the
                // block above ran.
                WinSettings.TTinChung.tenTinhDLyThue = WinSettings.HTKKHeaderInfo.tenTinhDLyThue;
                WinSettings.TTinChung.maTinhDLyThue = WinSettings.HTKKHeaderInfo.maTinhDLyThue;
                WinSettings.TTinChung.dthoaiDLyThue = WinSettings.HTKKHeaderInfo.dthoaiDLyThue;
                WinSettings.TTinChung.faxDLyThue = WinSettings.HTKKHeaderInfo.faxDLyThue;
                WinSettings.TTinChung.emailDLyThue = WinSettings.HTKKHeaderInfo.emailDLyThue;
                WinSettings.TTinChung.soHDongDLyThue = WinSettings.HTKKHeaderInfo.soHDongDLyThue;

                WinSettings.TTinChung.ngayKyHDDLyThue = WinSettings.HTKKHeaderInfo.ngayKyHDDLyThue;
                WinSettings.TTinChung.tenNVienDLyThue = WinSettings.HTKKHeaderInfo.tenNVienDLyThue;

                WinSettings.TTinChung.cchiHNghe = WinSettings.HTKKHeaderInfo.cchiHNghe;

                WinSettings.TTinChung.thang = WinSettings.TTPeriodInfo.Thang;
                WinSettings.TTinChung.quy = WinSettings.TTPeriodInfo.Quy;
                WinSettings.TTinChung.nam = WinSettings.TTPeriodInfo.Nam;

                WinSettings.TTinChung.SoTKNganHang = WinSettings.HTKKHeaderInfo.SoTKNganHang;
                WinSettings.TTinChung.TenDonViChuQuan = WinSettings.HTKKHeaderInfo.TenDonViChuQuan;
                WinSettings.TTinChung.MaSoThueDonViChuQuan = WinSettings.HTKKHeaderInfo.MaSoThueDonViChuQuan;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }
        /// <summary>
        /// Reverse of BindToKhaiInfoToTTinChung: restores form, period and header fields from
        /// WinSettings.TTinChung into WinSettings.ToKhaiInfo, TTPeriodInfo and HTKKHeaderInfo.
        /// Exceptions are logged and not rethrown, so a failure leaves the fields after it
        /// unrestored.
        /// </summary>
        public static void BindTTChungToToKhaiInfo()
        {
            try
            {

                WinSettings.ToKhaiInfo.MaToKhai = WinSettings.TTinChung.maTKhai;
                WinSettings.ToKhaiInfo.TenToKhai = WinSettings.TTinChung.tenTKhai;
                WinSettings.ToKhaiInfo.MoTaBieuMau = WinSettings.TTinChung.moTaBMau;
                // The loaded pbanTKhaiXML goes into VersionXMLOld, so the form's current
                // VersionXML keeps the value from the menu.
                WinSettings.ToKhaiInfo.VersionXMLOld = WinSettings.TTinChung.pbanTKhaiXML;

                WinSettings.TTPeriodInfo.LoaiToKhai = WinSettings.TTinChung.loaiTKhai;
                WinSettings.TTPeriodInfo.SoLan = WinSettings.TTinChung.soLan;
                WinSettings.TTPeriodInfo.KieuKy = WinSettings.TTinChung.kieuKy;
                // The declared period kyKKhai is restored into kyKKhai.
                WinSettings.TTPeriodInfo.kyKKhai = WinSettings.TTinChung.kyKKhai;

                WinSettings.TTPeriodInfo.TuNgay = WinSettings.TTinChung.kyKKhaiTuNgay;
                WinSettings.TTPeriodInfo.DenNgay = WinSettings.TTinChung.kyKKhaiDenNgay;
                WinSettings.TTPeriodInfo.TuThang = WinSettings.TTinChung.kyKKhaiTuThang;
                WinSettings.TTPeriodInfo.DenThang = WinSettings.TTinChung.kyKKhaiDenThang;

                WinSettings.HTKKHeaderInfo.maCQTNoiNop = WinSettings.TTinChung.maCQTNoiNop;
                WinSettings.HTKKHeaderInfo.tenCQTNoiNop = WinSettings.TTinChung.tenCQTNoiNop;
                WinSettings.HTKKHeaderInfo.maCQTCapCuc = WinSettings.TTinChung.maCQTCapCuc;
                WinSettings.HTKKHeaderInfo.tenCQTCapCuc = WinSettings.TTinChung.tenCQTCapCuc;

                // Creation date and signer are cleared and the signing date is reset to today, so
                // these are not carried over from the loaded data.
                WinSettings.TTinChung.ngayLapTKhai = "";

                // The bank account and parent-unit fields are restored to the header here, the
                // reverse of the last three lines of BindToKhaiInfoToTTinChung.
                WinSettings.HTKKHeaderInfo.SoTKNganHang = WinSettings.TTinChung.SoTKNganHang;
                WinSettings.HTKKHeaderInfo.TenDonViChuQuan = WinSettings.TTinChung.TenDonViChuQuan;
                WinSettings.HTKKHeaderInfo.MaSoThueDonViChuQuan = WinSettings.TTinChung.MaSoThueDonViChuQuan;

                WinSettings.TTinChung.nguoiKy = "";
                WinSettings.TTinChung.ngayKy = DateTime.Now.ToString("dd/MM/yyyy");

                WinSettings.HTKKHeaderInfo.nganhNgheKD = WinSettings.TTinChung.nganhNgheKD;
                WinSettings.HTKKHeaderInfo.mst = WinSettings.TTinChung.mst;
                WinSettings.HTKKHeaderInfo.tenNNT = WinSettings.TTinChung.tenNNT;
                WinSettings.HTKKHeaderInfo.dchiNNT = WinSettings.TTinChung.dchiNNT;
                // A few lines in this block write TTinChung back to itself instead of to
                // HTKKHeaderInfo, so those header fields keep their current values.
                WinSettings.TTinChung.phuongXa = "";
                WinSettings.TTinChung.maHuyenNNT = WinSettings.TTinChung.maHuyenNNT;




                WinSettings.HTKKHeaderInfo.tenXaPhuongNNT = WinSettings.TTinChung.tenXaPhuongNNT;
                WinSettings.HTKKHeaderInfo.maXaPhuongNNT = WinSettings.TTinChung.maXaPhuongNNT;


                WinSettings.HTKKHeaderInfo.tenHuyenNNT = WinSettings.TTinChung.tenHuyenNNT;
                WinSettings.TTinChung.maTinhNNT = WinSettings.TTinChung.maTinhNNT;
                WinSettings.HTKKHeaderInfo.tenTinhNNT = WinSettings.TTinChung.tenTinhNNT;
                WinSettings.HTKKHeaderInfo.dthoaiNNT = WinSettings.TTinChung.dthoaiNNT;

                WinSettings.HTKKHeaderInfo.faxNNT = WinSettings.TTinChung.faxNNT;
                WinSettings.HTKKHeaderInfo.emailNNT = WinSettings.TTinChung.emailNNT;
                WinSettings.HTKKHeaderInfo.mstDLyThue = WinSettings.TTinChung.mstDLyThue;
                WinSettings.HTKKHeaderInfo.tenDLyThue = WinSettings.TTinChung.tenDLyThue;
                WinSettings.HTKKHeaderInfo.dchiDLyThue = WinSettings.TTinChung.dchiDLyThue;
                WinSettings.TTinChung.maHuyenDLyThue = WinSettings.TTinChung.maHuyenDLyThue;

                WinSettings.HTKKHeaderInfo.tenHuyenDLyThue = WinSettings.TTinChung.tenHuyenDLyThue;
                WinSettings.HTKKHeaderInfo.tenXaPhuongDLyThue = WinSettings.TTinChung.tenXaPhuongDLyThue;
                WinSettings.HTKKHeaderInfo.maXaPhuongDlyThue = WinSettings.TTinChung.maXaPhuongDlyThue;

                WinSettings.TTinChung.maTinhDLyThue = WinSettings.TTinChung.maTinhDLyThue;
                WinSettings.HTKKHeaderInfo.tenTinhDLyThue = WinSettings.TTinChung.tenTinhDLyThue;
                WinSettings.HTKKHeaderInfo.dthoaiDLyThue = WinSettings.TTinChung.dthoaiDLyThue;

                WinSettings.HTKKHeaderInfo.faxDLyThue = WinSettings.TTinChung.faxDLyThue;
                WinSettings.HTKKHeaderInfo.emailDLyThue = WinSettings.TTinChung.emailDLyThue;
                WinSettings.HTKKHeaderInfo.soHDongDLyThue = WinSettings.TTinChung.soHDongDLyThue;
                WinSettings.HTKKHeaderInfo.ngayKyHDDLyThue = WinSettings.TTinChung.ngayKyHDDLyThue;
                WinSettings.HTKKHeaderInfo.tenNVienDLyThue = WinSettings.TTinChung.tenNVienDLyThue;

                WinSettings.HTKKHeaderInfo.cchiHNghe = WinSettings.TTinChung.cchiHNghe;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds the export name as: first three characters of tenCQTCapCuc, "-", the padded MST,
        /// "-", MaFile, an optional "-Y" year, the period parts and "-L" with the attempt number.
        /// Any exception, for example a tenCQTCapCuc shorter than three characters making Substring
        /// throw, is logged and gives an empty string.
        /// </summary>
        public static string GetFileNameToSave(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo periodInfo, HTKKHeaderInfo HeaderInfo)
        {
            string fileName = string.Empty;
            try
            {
                string tencqtCapCuc = HeaderInfo.tenCQTCapCuc;
                // The MST comes from WinSettings.HTKKHeaderInfo, not from the HeaderInfo argument.
                // It is padded to 13 before dashes are removed: "0101234567" becomes
                // "0101234567000", while "0101234567-001" (14 characters) is not padded and
                // becomes "0101234567001".
                String mst = WinSettings.HTKKHeaderInfo.mst.PadRight(13, '0').Replace("-", "");
                // SoLan is left-padded to two digits, so "1" gives "L01" and "12" stays "L12"; a
                // null SoLan throws and the result is empty.
                string strLan = "L" + periodInfo.SoLan.PadLeft(2, '0');
                // With tenCQTCapCuc "ABCxyz", that MST and MaFile "01GTGT", this gives
                // "ABC-0101234567000-01GTGT".
                fileName = tencqtCapCuc.Substring(0, 3) + "-" + mst + "-" + ToKhaiInfo.MaFile;

                // KieuKy "11" adds "-Y" plus Nam before any month or day parts.
                if (periodInfo.KieuKy == "11")
                {
                    fileName = fileName + "-Y" + periodInfo.Nam;
                }

                if (periodInfo.TuThang != null && periodInfo.TuThang != "")
                {
                    // Only TuThang gets a leading dash; DenThang, TuNgay and DenNgay are appended
                    // with no separator, slashes removed. If TuThang is empty but a later part is
                    // set, that part is joined straight onto MaFile or the year.
                    fileName = fileName + "-" + periodInfo.TuThang.Replace("/", "");
                }
                if (periodInfo.DenThang != null && periodInfo.DenThang != "")
                {
                    fileName += periodInfo.DenThang.Replace("/", "");
                }
                if (periodInfo.TuNgay != null && periodInfo.TuNgay != "")
                {
                    fileName += periodInfo.TuNgay.Replace("/", "");
                }
                if (periodInfo.DenNgay != null && periodInfo.DenNgay != "")
                {
                    fileName += periodInfo.DenNgay.Replace("/", "");
                }

                // The attempt suffix always ends the name, so the finished example reads
                // "ABC-0101234567000-01GTGT-L01" when SoLan is "1" and no period parts are set.
                fileName = fileName + "-" + strLan;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                fileName = string.Empty;
            }
            return fileName;
        }
    }
}
