/*
 * Fills the common header block of exported declaration XML from the shared WinSettings state.
 * xmlExportTTinChung finds HSoThueDTu/HSoKhaiThue/TTinChung and lets xmlExportTTinChungProcessNode
 * copy same-named HTKKCMCTTinChungInfo properties into it by recursion. It then rewrites dates to
 * yyyy-MM-dd, adds a hyphen to 13-character mst values, applies MenuID-specific period, soLan and
 * office rules, and stores computed period bounds back into WinSettings.TTinChung.
 * xmlExportTTinChungKHBS fills the Header of a PL01_1_KHBS or PL01_KHBS document from that same
 * state and so picks up those bounds when it runs afterwards, while xmlExportTTinChungHDDT fills
 * TKhai/DLTKhai/TTChung through a fixed name table. Each method catches any exception and only
 * logs it, so a failure leaves the document partly updated.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Security;
using System.IO;
using System.Windows.Forms;
using TAX.HTKK.Business;
using System.Globalization;
using System.Xml.Serialization;
using System.IO.Compression;
using Ionic.Zip;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {

        /// <summary>
        /// Edits the passed document in place. The blocks run in a fixed order, so a later MenuID
        /// rule overwrites what an earlier step wrote; for example soLan is first defaulted to "0"
        /// and then may be replaced by soLanTT or LanXuatBan.
        /// </summary>
        public static void xmlExportTTinChung(XmlDocument xmlExportContent)
        {
            try
            {
                // When this path is missing the node is null: the ProcessNode call logs its own
                // exception, the ngayKy lookup below then throws, and the outer catch logs it, so
                // no later rule runs.
                XmlNode nodeXMLTTinChung = xmlExportContent.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung");
                //Cập nhật các thông tin chung
                xmlExportTTinChungProcessNode(nodeXMLTTinChung);

                #region ThongTinXe
                XmlNode Nodefe;
                XmlNode Nodefe2;

                XmlNode Nodeeff;
                XmlNode Nodefess;
                // Checks whether MenuID followed by "~" occurs in the tilde-separated list, e.g.
                // "L4" matches through "L4~". For these forms the ward name and code come from
                // HTKKHeaderInfo and both district fields are emptied.
                if ("L4~L7~L3~L8~B9~J9~K5~M9~M8~D9~E5~K4~E3~E1~E2~K2~K3~E9~E6~E4~P7~R9~R6~U7~X9~Y1~Y2~Y3~Y4~Y5~Y6~Y7~Y8~Y9~Z8~W1~S1~S2~S3~S4~W4~W3~S5~Z2~Z4~Z3~Z8~S9~W7~".IndexOf(WinSettings.MenuID + "~") >= 0)
                {

                    // Both the header node and HTKKHeaderInfo must exist, otherwise the NNT
                    // address fields are left as ProcessNode filled them.
                    if (nodeXMLTTinChung != null && WinSettings.HTKKHeaderInfo != null)
                    {
                        Nodefe = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/NNT/tenXaNNT");
                        if (Nodefe != null)
                        {
                            Nodefe.InnerText = WinSettings.HTKKHeaderInfo.tenXaPhuongNNT;
                        }
                        Nodefe2 = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/NNT/maXaNNT");
                        if (Nodefe2 != null)
                        {
                            Nodefe2.InnerText = WinSettings.HTKKHeaderInfo.maXaPhuongNNT;
                        }
                        Nodeeff = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/NNT/tenHuyenNNT");
                        if (Nodeeff != null)
                        {
                            // The district elements are kept but given empty text rather than
                            // removed, so the element layout of the document is unchanged.
                            Nodeeff.InnerText = "";
                        }
                        Nodefess = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/NNT/maHuyenNNT");
                        if (Nodefess != null)
                        {
                            Nodefess.InnerText = "";
                        }

                    }

                }
                #endregion

                XmlNode node;

                //Cap nhat ngay ky lai XML
                string _ngayKy = "";
                // Converts the stored signing date from day/month/year to yyyy-MM-dd. Example:
                // "5/3/2024" has length 8 and splits into 5, 3 and 2024, each one-digit part gets
                // a leading zero, and the result is "2024-03-05"; "05/03/24" likewise becomes
                // "2024-03-05" because a two-digit year gets the prefix "20".
                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/ngayKy");
                if (node != null)
                {
                    _ngayKy = node.InnerText;
                    // For MenuID "07" the period value kyKKhai is used as the date source instead
                    // of the text already in the element.
                    if (WinSettings.MenuID == "07") _ngayKy = WinSettings.TTPeriodInfo.kyKKhai;
                    // Shorter texts such as "5/3/24" (length 6) are not converted and keep their
                    // original form.
                    if (_ngayKy.Length >= 8)
                    {
                        string[] datesplit = _ngayKy.Split(new char[] { '/' });
                        if (datesplit.Length == 3)
                        {
                            if (datesplit[0].Length == 1) datesplit[0] = "0" + datesplit[0];
                            if (datesplit[1].Length == 1) datesplit[1] = "0" + datesplit[1];
                            if (datesplit[2].Length == 2) datesplit[2] = "20" + datesplit[2];

                        }
                        node.InnerText = datesplit[2] + "-" + datesplit[1] + "-" + datesplit[0];
                    }

                    // When the element is still empty after the conversion, today's date is used,
                    // and any xsi:nil attribute is removed so the element does not stay marked nil
                    // while it holds a value.
                    if (HTKKFormater.isNullString(node.InnerText))
                    {
                        node.InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                        node.Attributes.Remove(node.Attributes["xsi:nil"]);
                    }
                }


                // Repeats the same conversion and fallback for layouts where ngayKy sits directly
                // under TTinTKhaiThue rather than under TKhaiThue.
                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/ngayKy");
                if (node != null)
                {
                    _ngayKy = node.InnerText;
                    if (WinSettings.MenuID == "07") _ngayKy = WinSettings.TTPeriodInfo.kyKKhai;
                    if (_ngayKy.Length >= 8)
                    {
                        string[] datesplit = _ngayKy.Split(new char[] { '/' });
                        if (datesplit.Length == 3)
                        {
                            if (datesplit[0].Length == 1) datesplit[0] = "0" + datesplit[0];
                            if (datesplit[1].Length == 1) datesplit[1] = "0" + datesplit[1];
                            if (datesplit[2].Length == 2) datesplit[2] = "20" + datesplit[2];

                        }
                        node.InnerText = datesplit[2] + "-" + datesplit[1] + "-" + datesplit[0];
                    }

                    //Tu dong lap ngay kê khai mặc định bằng ngày hiện tại của máy khi kê khai
                    if (HTKKFormater.isNullString(node.InnerText))
                    {
                        node.InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                        node.Attributes.Remove(node.Attributes["xsi:nil"]);
                    }
                }

                //C.22 Cập nhật ngày lặp tờ khai lại XML
                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/ngayLapTKhai");
                if (node != null)
                {
                    // Always overwrites the element with today's date, building it from its parts
                    // with zero padding, e.g. 5 March 2024 gives "2024-03-05".
                    node.InnerText = DateTime.Now.Year + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0');
                }

                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/soLan");
                if (node != null)
                {
                    // soLan gets "0" only when empty; an existing value is kept unless a MenuID
                    // rule further down replaces it.
                    if (String.IsNullOrEmpty(node.InnerText)) node.InnerText = "0";
                }

                //Thông tin người nhận ủy quyền

                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/DLyThue/ngayKyHDDLyThue");
                if (node != null)
                {
                    String _ngayKyXML = node.InnerText;
                    if (_ngayKyXML.Length >= 8)
                    {
                        // Reads the date by position, so it expects dd/MM/yyyy: "07/08/2023" gives
                        // "2023-08-07".
                        node.InnerText = _ngayKyXML.Substring(6, 4) + "-" + _ngayKyXML.Substring(3, 2).PadLeft(2, '0') + "-" + _ngayKyXML.Substring(0, 2).PadLeft(2, '0');
                    }
                    // Tests the original text, not the rewritten one. An empty contract date is
                    // marked xsi:nil="true" in the XMLSchema-instance namespace instead of being
                    // left as an empty element.
                    if (String.IsNullOrEmpty(_ngayKyXML))
                    {
                        XmlNode attribute = node.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                        attribute.Value = "true";
                        node.Attributes.SetNamedItem(attribute);
                        node.Normalize();
                    }
                }

                // Xóa dấu - ở mã số thuế
                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/NNT/mst");
                if (node != null)
                {
                    if (node.InnerXml.Trim().Length == 13)
                    {
                        // Any mst whose trimmed text has 13 characters is split into its first 10
                        // characters, a hyphen and its last 3, e.g. "0101234567001" becomes
                        // "0101234567-001"; values of other lengths are left as they are.
                        node.InnerXml = node.InnerXml.Substring(0, 10) + "-" + node.InnerXml.Substring(10, 3);
                    }
                }


                // Applies the same 10-hyphen-3 split to mstDLyThue.
                node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/DLyThue/mstDLyThue");
                if (node != null)
                {
                    if (node.InnerXml.Trim().Length == 13)
                    {
                        node.InnerXml = node.InnerXml.Substring(0, 10) + "-" + node.InnerXml.Substring(10, 3);
                    }
                }

                // These four MenuIDs keep mst, ngayNhanTKhai and nhanKQQuaBuuDien directly under
                // TTinTKhaiThue, so those elements get the same hyphen rule and nil marking here.
                if (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9" || WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8")
                {
                    node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/mst");
                    if (node != null)
                    {
                        if (node.InnerXml.Trim().Length == 13)
                        {
                            node.InnerXml = node.InnerXml.Substring(0, 10) + "-" + node.InnerXml.Substring(10, 3);
                        }
                    }

                    node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/ngayNhanTKhai");
                    // The xsi:nil attribute is created in all cases but is attached only when the
                    // element text is empty.
                    XmlNode attribute = node.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                    attribute.Value = "true";
                    if (node.InnerText == "")
                    {
                        node.Attributes.SetNamedItem(attribute);
                    }

                    // Looks up nhanKQQuaBuuDien and gives it a fresh attribute, because an
                    // attribute node can belong to only one element.
                    node = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/nhanKQQuaBuuDien");
                    attribute = node.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                    attribute.Value = "true";
                    if (node.InnerText == "")
                    {
                        node.Attributes.SetNamedItem(attribute);
                    }

                }

                //Xử lý kiểu kỳ của các loại tờ khai năm
                if (WinSettings.KieuKy.Equals("22"))
                {
                    // A KieuKy setting of "22" makes the period type "Y".
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText = "Y";
                }

                //Xử lý kiểu kỳ của các loại tờ khai GTGT
                if ((WinSettings.MenuID == "G7" || WinSettings.MenuID == "Q4") && WinSettings.TTPeriodInfo.KieuKy.Equals("D_D"))
                {
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText = "D";
                }

                //Xử lý kiểu kỳ quý của tờ khai tài chính nhà nước Q4
                if (WinSettings.MenuID == "10" || WinSettings.MenuID == "67")
                {
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText = "D";
                }

                // The block applies to the listed MenuIDs, and to any MenuID found inside "U8~",
                // when LoaiToKhai is "T". The form is then written as type "B", and soLan takes
                // the class field soLanTT.
                if ((WinSettings.MenuID == "G4" || WinSettings.MenuID == "N5" || WinSettings.MenuID == "H5" || WinSettings.MenuID == "O7" || WinSettings.MenuID == "P5" || WinSettings.MenuID == "U6" || "U8~".Contains(WinSettings.MenuID)) && WinSettings.TTPeriodInfo.LoaiToKhai == "T")
                {
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/loaiTKhai").InnerText = "B";
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/soLan").InnerText = soLanTT;
                }

                //Nếu có trường số lần GTGT 01/GTGT và Quyết toán Thuế GTGT
                if (WinSettings.MenuID == "G3")
                {
                    // For G3, a period type "M" is written as "DK", with kyKKhai used for both the
                    // from-month and the to-month; "D" becomes "LD". In either case soLan is taken
                    // from LanXuatBan.
                    if (WinSettings.TTPeriodInfo.KieuKy.Equals("M"))
                    {
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText = "DK";
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuThang").InnerXml = System.Security.SecurityElement.Escape(WinSettings.TTPeriodInfo.kyKKhai);
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenThang").InnerXml = System.Security.SecurityElement.Escape(WinSettings.TTPeriodInfo.kyKKhai);
                    }

                    else if (WinSettings.TTPeriodInfo.KieuKy.Equals("D"))
                    {
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText = "LD";
                    }
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/soLan").InnerText = WinSettings.TTPeriodInfo.LanXuatBan;
                }

                //Không có số lần ở tờ khai 02/GTGT
                if (WinSettings.MenuID == "N2" || WinSettings.MenuID == "N6")
                {
                    // The first three characters of kyKKhai are dropped, e.g. "15/03/2024" becomes
                    // "03/2024", and the period type is forced to "M".
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kieuKy").InnerText = "M";
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText = WinSettings.TTPeriodInfo.kyKKhai.Substring(3);
                }

                //Nếu các tờ khai có khởi tạo Kỳ tính thuế là Bắt đầu từ ngày ... Đến ngày
                if (WinSettings.MenuID == "G7" || WinSettings.MenuID == "G8" || WinSettings.MenuID == "G5" || WinSettings.MenuID == "G6" || WinSettings.MenuID == "L1")
                {
                    // Both bounds are recomputed when either is empty; when both are filled they
                    // are kept.
                    if (String.IsNullOrEmpty(nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuNgay").InnerText) || String.IsNullOrEmpty(nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenNgay").InnerText))
                    {
                        DateTime oneDate = GeneralFunctions.GetNgayDauKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
                        // With kyKKhaiTuThang "03/2024", the from-date is "01/03/2024". Without
                        // it, the date comes from GetNgayDauKyKeKhai as dd/MM/yyyy.
                        String fromDateString = !String.IsNullOrEmpty(WinSettings.TTinChung.kyKKhaiTuThang) ? "01/" + SecurityElement.Escape(WinSettings.TTinChung.kyKKhaiTuThang) : SecurityElement.Escape(oneDate.ToString("dd/MM/yyyy"));
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuNgay").InnerXml = fromDateString;

                        DateTime toDate = GeneralFunctions.GetNgayCuoiKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
                        // The last day of the to-month is found by parsing its first day, adding
                        // one month and going back one day. Example: "02/2024" gives 01/02/2024,
                        // then 01/03/2024, then 29/02/2024.
                        DateTime dddd1 = String.IsNullOrEmpty(WinSettings.TTinChung.kyKKhaiDenThang) ? DateTime.MinValue : DateTime.ParseExact("01/" + WinSettings.TTinChung.kyKKhaiDenThang , "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DateTime dddd = !String.IsNullOrEmpty(WinSettings.TTinChung.kyKKhaiDenThang) ? dddd1.AddMonths(1).AddDays(-1) : DateTime.MinValue;
                        // When kyKKhaiDenThang is empty, the to-date falls back to
                        // GetNgayCuoiKyKeKhai.
                        String toDateString = !String.IsNullOrEmpty(WinSettings.TTinChung.kyKKhaiDenThang) ? dddd.ToString("dd/MM/yyyy") : SecurityElement.Escape(toDate.ToString("dd/MM/yyyy"));
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenNgay").InnerXml = toDateString;

                        // The computed bounds are written back to the shared TTinChung, so a later
                        // xmlExportTTinChungKHBS call uses the same dates instead of computing its
                        // own.
                        WinSettings.TTinChung.kyKKhaiTuNgay = fromDateString;
                        WinSettings.TTinChung.kyKKhaiDenNgay = toDateString;
                    }

                }

                //Khai báo phí, lệ phí
                if ("H6" == WinSettings.MenuID)
                {
                    // This block relies on the earlier ngayKy conversion having run, because it
                    // parses the text as yyyy-MM-dd. Example: "2024-03-05" gives kyKKhai
                    // "03/2024".
                    XmlNode ngayKy = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/ngayKy");
                    if (ngayKy != null && !String.IsNullOrEmpty(ngayKy.InnerText))
                    {
                        XmlNode kyKKhai = nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai");
                        DateTime k1 = DateTime.ParseExact(ngayKy.InnerText.Trim(), "yyyy-MM-dd", CultureInfo.CurrentCulture);
                        kyKKhai.InnerXml = k1.ToString("MM/yyyy");
                    }
                }

                //Khai báo phí, lệ phí
                if ("Q4" == WinSettings.MenuID)
                {
                    //kỳ lần đầu trống
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText = "";

                    // For Q4, kyKKhai is always emptied. For a yearly period with a missing bound,
                    // TuThang and DenThang are read as years: DenThang "2024" gives 01/01/2024,
                    // then 01/01/2025 after adding a year, then 31/12/2024. TuThang "2023" gives
                    // the from-date "01/01/2023".
                    if (WinSettings.TTPeriodInfo.KieuKy == "Y" && (string.IsNullOrEmpty(nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuNgay").InnerText) || string.IsNullOrEmpty(nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenNgay").InnerText)))
                    {
                        string sFromDate = "01/01/" + WinSettings.TTPeriodInfo.TuThang;
                        DateTime d1 = new DateTime(Convert.ToInt32(WinSettings.TTPeriodInfo.DenThang), 1, 1).AddYears(1).AddDays(-1);
                        string sToDate = d1.ToString("dd/MM/yyyy");
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuNgay").InnerText = sFromDate;
                        nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenNgay").InnerText = sToDate;
                    }
                }

                //Khai báo thuế Bảo vệ môi trương đối với xăng dầu
                if (WinSettings.MenuID == "P7" || WinSettings.MenuID == "Q7" || WinSettings.MenuID == "Q6" || WinSettings.MenuID == "Q5")
                {
                    // For these four MenuIDs, fixed values overwrite whatever office name and code
                    // ProcessNode copied.
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/tenCQTNoiNop").InnerText = "Chi cục Thuế doanh nghiệp lớn";
                    nodeXMLTTinChung.SelectSingleNode("TTinTKhaiThue/TKhaiThue/maCQTNoiNop").InnerText = "82500";
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged under this method's name and not rethrown, so the
                // caller cannot tell that the header is incomplete.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cập nhật thông tin chung cho file XML của tờ khai bổ sung kèm hồ sơ
        /// </summary>
        /// <param name="xmlExportContent"></param>
        /// <returns></returns>
        public static XmlNode xmlExportTTinChungKHBS(XmlDocument xmlExportContent)
        {
            // The header node is returned even after an exception. It is null when neither header
            // path exists, and otherwise it may be partly filled.
            XmlNode nodeXMLTTinChungKHBS = null;
            try
            {
                // Looks for the PL01_1_KHBS header first and uses PL01_KHBS only when the first is
                // absent.
                nodeXMLTTinChungKHBS = xmlExportContent.SelectSingleNode("PL01_1_KHBS/Header");
                if (nodeXMLTTinChungKHBS == null)
                    nodeXMLTTinChungKHBS = xmlExportContent.SelectSingleNode("PL01_KHBS/Header");

                if (nodeXMLTTinChungKHBS != null)
                {
                    //Xử lý điền thông tin cho tờ khai PL01-KHBS bổ sung kèm hồ sơ
                    nodeXMLTTinChungKHBS.SelectSingleNode("maTKhai").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.maTKhai);
                    // Values go in through InnerXml, so they are escaped first; a name containing
                    // "&" or "<" is stored as an entity rather than read as markup.
                    nodeXMLTTinChungKHBS.SelectSingleNode("tenTKhai").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.tenTKhai);
                    nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kieuKy").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.kieuKy);
                    nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kyKKhai").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.kyKKhai);
                    nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kyKKhaiTuThang").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.kyKKhaiTuThang);
                    nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kyKKhaiDenThang").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.kyKKhaiDenThang);
                    nodeXMLTTinChungKHBS.SelectSingleNode("soLan").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.soLan);

                    DateTime oneDate = GeneralFunctions.GetNgayDauKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
                    // Uses the from-date stored in TTinChung when there is one, such as the one
                    // xmlExportTTinChung writes back, and computes the first day of the period
                    // only when it is empty.
                    string fromDateString = !String.IsNullOrEmpty(WinSettings.TTinChung.kyKKhaiTuNgay) ? SecurityElement.Escape(WinSettings.TTinChung.kyKKhaiTuNgay) : SecurityElement.Escape(oneDate.ToString("dd/MM/yyyy"));
                    nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kyKKhaiTuNgay").InnerXml = fromDateString;

                    DateTime toDate = GeneralFunctions.GetNgayCuoiKyKeKhai(WinSettings.TTinChung, WinSettings.TTPeriodInfo);
                    // The to-date follows the same rule, preferring kyKKhaiDenNgay over
                    // GetNgayCuoiKyKeKhai.
                    string toDateString = !String.IsNullOrEmpty(WinSettings.TTinChung.kyKKhaiDenNgay) ? SecurityElement.Escape(WinSettings.TTinChung.kyKKhaiDenNgay) : SecurityElement.Escape(toDate.ToString("dd/MM/yyyy"));
                    nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kyKKhaiDenNgay").InnerXml = toDateString;

                    // The hyphen is added to the value taken from TTinChung, not to the XML text;
                    // a 13-character mst becomes 10 characters, a hyphen and 3 characters, and any
                    // other length is copied unchanged.
                    if (WinSettings.TTinChung.mst.Trim().Length == 13)
                    {
                        nodeXMLTTinChungKHBS.SelectSingleNode("mst").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.mst.Substring(0, 10) + "-" + WinSettings.TTinChung.mst.Substring(10, 3));
                    }
                    else
                    {
                        nodeXMLTTinChungKHBS.SelectSingleNode("mst").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.mst);
                    }

                    nodeXMLTTinChungKHBS.SelectSingleNode("tenNNT").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.tenNNT);

                    if (WinSettings.TTinChung.mstDLyThue.Trim().Length == 13)
                    {
                        nodeXMLTTinChungKHBS.SelectSingleNode("mstDLyThue").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.mstDLyThue.Substring(0, 10) + "-" + WinSettings.TTinChung.mstDLyThue.Substring(10, 3));
                    }
                    else
                    {
                        nodeXMLTTinChungKHBS.SelectSingleNode("mstDLyThue").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.mstDLyThue);
                    }

                    nodeXMLTTinChungKHBS.SelectSingleNode("tenDLyThue").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.tenDLyThue);
                    nodeXMLTTinChungKHBS.SelectSingleNode("soHDongDLyThue").InnerXml = SecurityElement.Escape(WinSettings.TTinChung.soHDongDLyThue);
                    // Converts the agent contract date from dd/MM/yyyy to yyyy-MM-dd, e.g.
                    // "07/08/2023" gives "2023-08-07". An empty value is written as an empty
                    // string and gets xsi:nil further down.
                    nodeXMLTTinChungKHBS.SelectSingleNode("ngayKyHDDLyThue").InnerXml = String.IsNullOrEmpty(WinSettings.TTinChung.ngayKyHDDLyThue) ? "" : DateTime.ParseExact(WinSettings.TTinChung.ngayKyHDDLyThue, "dd/MM/yyyy", CultureInfo.CurrentCulture).ToString("yyyy-MM-dd");

                    // Kiểm tra nếu là tờ khai GTGT 01/GTGT
                    // Lấy Loại tiền từ GTGT 01
                    XmlNode mct;
                    String loaiTien;

                    // The MapMCT.xml entry for the current MenuID may carry a LoaiTienPath
                    // attribute, which gives the path of the static cell that holds the currency
                    // code.
                    mct = WinFnProcess.GetMCT01("MapMCT.xml", WinSettings.ToKhaiInfo.MenuID);

                    loaiTien = mct.Attributes["LoaiTienPath"] != null ? mct.Attributes["LoaiTienPath"].Value.Trim() : "";
                    // Without a currency path, the unit fields on the header's parent are set only
                    // if ma_DonViTien exists there. They are emptied for S3, S4 and W3 and set to
                    // VND for every other MenuID.
                    if (String.IsNullOrEmpty(loaiTien))
                    {
                        if (nodeXMLTTinChungKHBS.ParentNode != null
                            && nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ma_DonViTien") != null)
                        {
                            if ("~S3~S4~W3~".IndexOf(WinSettings.MenuID + "~") >= 0)
                            {
                                nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ma_DonViTien").InnerXml = "";
                                nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ten_DonViTien").InnerXml = "";
                            }
                            else
                            {
                                nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ma_DonViTien").InnerXml = "VND";
                                nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ten_DonViTien").InnerXml = "Đồng Việt Nam";
                            }
                        }
                    }
                    else
                    {
                        // Searches the first sheet's static cells for the one at loaiTien, and
                        // stops at the first match. "USD" maps to USD and any other value maps to
                        // VND; if no cell matches, the unit fields stay as they were.
                        foreach (HTKKCMCCellInfo cell in WinSettings.ToKhaiInfo.SheetInfos[0].StaticCells)
                        {
                            if (cell != null && cell.Path == loaiTien)
                            {
                                nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ma_DonViTien").InnerXml = cell.Value == "USD" ? "USD" : "VND";
                                nodeXMLTTinChungKHBS.ParentNode.SelectSingleNode("ten_DonViTien").InnerXml = cell.Value == "USD" ? "Đô la Mỹ" : "Đồng Việt Nam";
                                break;
                            }
                        }
                    }
                    // Update thông tin người nhận ủy quyền
                    // Nếu không có thì thêm xsi:nil
                    XmlNode mstDLyThue = nodeXMLTTinChungKHBS.SelectSingleNode("mstDLyThue");
                    // mstDLyThue and ngayKyHDDLyThue are marked xsi:nil="true" when empty, each
                    // with its own new attribute node created from the header's owner document.
                    XmlNode attribute2 = mstDLyThue.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                    attribute2.Value = "true";
                    if (mstDLyThue.InnerText == "")
                    {
                        mstDLyThue.Attributes.SetNamedItem(attribute2);
                    }

                    XmlNode ngayKyHDDLyThue = nodeXMLTTinChungKHBS.SelectSingleNode("ngayKyHDDLyThue");
                    attribute2 = ngayKyHDDLyThue.OwnerDocument.CreateNode(XmlNodeType.Attribute, "xsi:nil", "http://www.w3.org/2001/XMLSchema-instance");
                    attribute2.Value = "true";
                    if (ngayKyHDDLyThue.InnerText == "")
                    {
                        ngayKyHDDLyThue.Attributes.SetNamedItem(attribute2);
                    }

                    //Xử lý kiểu kỳ của các loại tờ khai GTGT
                    if (WinSettings.MenuID == "G7" && WinSettings.TTinChung.kieuKy == "D_D")
                    {
                        // The G7 rule from the main header also applies here: a "D_D" period is
                        // written as "D".
                        nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kieuKy").InnerXml = "D";
                    }

                    //Xử lý kiểu kỳ của các loại tờ khai TNCN - Sửa thành "Y"
                    if ((WinSettings.MenuID == "C9" || WinSettings.MenuID == "D6" || WinSettings.MenuID == "X9" || WinSettings.MenuID == "Y1") && WinSettings.TTinChung.kieuKy == "D_D")
                    {
                        // For C9, D6, X9 and Y1, a "D_D" period is written as "Y".
                        nodeXMLTTinChungKHBS.SelectSingleNode("KyKKhaiThue/kieuKy").InnerXml = "Y";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            return nodeXMLTTinChungKHBS;
        }

        /// <summary>
        /// Cập nhật thông tin chung cho file XML của tờ khai hóa đơn điện tử
        /// </summary>
        /// <param name="xmlExportContent"></param>
        public static void xmlExportTTinChungHDDT(XmlDocument xmlExportContent)
        {
            try
            {
                // Uses the invoice declaration layout, where the common block sits at
                // TKhai/DLTKhai/TTChung.
                XmlNode nodeXMLTTinChung = xmlExportContent.SelectSingleNode("TKhai/DLTKhai/TTChung");

                //Cập nhật các thông tin chung điện tử
                xmlExportTTinChungProcessNodeHDDT(nodeXMLTTinChung);

                //Update lại một số dữ liệu, ngày kỳ kê khai
                XmlNode node = nodeXMLTTinChung.SelectSingleNode("NLap");
                // Converts NLap the opposite way to the main header, from yyyy-MM-dd to
                // dd/MM/yyyy, e.g. "2024-03-05" gives "05/03/2024". Text that does not split into
                // three parts on "-" is left as it is.
                if (node != null)
                {
                    string _ngayKy = node.InnerText;
                    if (_ngayKy.Length >= 8)
                    {
                        string[] datesplit = _ngayKy.Split(new char[] { '-' });
                        if (datesplit.Length == 3)
                        {
                            node.InnerText = datesplit[2] + "/" + datesplit[1] + "/" + datesplit[0];
                        }
                    }
                }

                // Xóa dấu - ở mã số thuế
                node = nodeXMLTTinChung.SelectSingleNode("MST");
                // MST and MSTDLThue were just copied from TTinChung, and here a 13-character value
                // gets the same 10-hyphen-3 split.
                if (node != null)
                {
                    if (node.InnerXml.Trim().Length == 13)
                    {
                        node.InnerXml = node.InnerXml.Substring(0, 10) + "-" + node.InnerXml.Substring(10, 3);
                    }
                }

                node = nodeXMLTTinChung.SelectSingleNode("MSTDLThue");
                if (node != null)
                {
                    if (node.InnerXml.Trim().Length == 13)
                    {
                        node.InnerXml = node.InnerXml.Substring(0, 10) + "-" + node.InnerXml.Substring(10, 3);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        public static void xmlExportTTinChungProcessNode(XmlNode xChildNode)
        {
            try
            {
                // find records whether this node's name matched a property; when it did, the
                // node's children are not visited.
                bool find = false;
                string sValue = "";
                // Reflects over the public properties of HTKKCMCTTinChungInfo; an element whose
                // name equals a property name receives that property's value from
                // WinSettings.TTinChung, e.g. an element named mst gets TTinChung.mst.
                foreach (PropertyInfo pInfo in typeof(HTKKCMCTTinChungInfo).GetProperties())
                {

                    if (xChildNode.Name == pInfo.Name)
                    {
                        //Không cập nhật khi tờ khai 39 và kỳ tính thuế là khác tháng
                        if ((xChildNode.Name == "kyKKhaiTuNgay" || xChildNode.Name == "kyKKhaiDenNgay") && WinSettings.MenuID == "39")
                            break;
                        // For MenuIDs 91 and 10 these two elements skip their match and keep
                        // scanning. No other property has the same name, so the node ends
                        // unmatched and keeps its value.
                        if ((xChildNode.Name == "tenNVienDLyThue" || xChildNode.Name == "cchiHNghe") && (WinSettings.MenuID == "91" || WinSettings.MenuID == "10"))
                            continue;
                        // && binds before ||, so this reads (empty && MenuID is "07") || MenuID is
                        // not "07". Form 07 only fills empty elements, and every other form
                        // overwrites them.
                        if (HTKKFormater.isNullString(xChildNode.InnerXml) && WinSettings.MenuID == "07" || WinSettings.MenuID != "07")
                        {
                            // If the property value is null, ToString throws here. This call's
                            // catch logs it and the node keeps its text, while the caller's loop
                            // goes on with the sibling nodes.
                            sValue = pInfo.GetValue(WinSettings.TTinChung, null).ToString();
                            // An empty pbanTKhaiXML falls back to the form's VersionXML.
                            if (pInfo.Name == "pbanTKhaiXML" && ConvertHelpers.IsNullOrEmpty(sValue, ""))
                                sValue = WinSettings.ToKhaiInfo.VersionXML;
                            if (!SecurityElement.IsValidText(sValue))
                            {
                                sValue = SecurityElement.Escape(sValue);
                            }
                            // Every matched property is written escaped. For pbanTKhaiXML this is
                            // then replaced by sValue, so the VersionXML fallback takes effect.
                            xChildNode.InnerXml = SecurityElement.Escape(pInfo.GetValue(WinSettings.TTinChung, null).ToString());
                            if (pInfo.Name == "pbanTKhaiXML")
                            {
                                xChildNode.InnerXml = sValue;
                            }

                        }
                        // Set even when form 07 skipped the write, so a filled element's children
                        // are still not visited.
                        find = true;
                        break;
                    }
                }

                if (!find)
                {
                    // Recurses depth-first through all child nodes, including text nodes, whose
                    // "#text" name never matches a property.
                    foreach (XmlNode xEachChildNode in xChildNode.ChildNodes)
                        xmlExportTTinChungProcessNode(xEachChildNode);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public static void xmlExportTTinChungProcessNodeHDDT(XmlNode xChildNode)
        {
            try
            {
                // Only direct children of the block are visited, with no recursion. Each known
                // element name maps to one TTinChung property, DVTTe is always "VND", and elements
                // with other names are left untouched.
                foreach (XmlNode EachnodeXml in xChildNode.ChildNodes)
                {
                    if (EachnodeXml.Name == "PBan")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.pbanTKhaiXML);

                    if (EachnodeXml.Name == "MSo")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.moTaBMau);

                    if (EachnodeXml.Name == "Ten")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.tenTKhai);

                    if (EachnodeXml.Name == "LKTThue")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.kieuKy);

                    if (EachnodeXml.Name == "KTThue")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.kyKKhai);

                    if (EachnodeXml.Name == "TNNT")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.tenNNT);

                    if (EachnodeXml.Name == "MST")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.mst);

                    if (EachnodeXml.Name == "TDLThue")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.tenDLyThue);

                    if (EachnodeXml.Name == "MSTDLThue")
                        EachnodeXml.InnerXml = SecurityElement.Escape(WinSettings.TTinChung.mstDLyThue);

                    if (EachnodeXml.Name == "DVTTe")
                        EachnodeXml.InnerXml = SecurityElement.Escape("VND");
                }

            }
            catch (Exception ex)
            {
                // As in the other methods, the exception is logged and not rethrown; children
                // after the failing one are left unfilled.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
       
    }
}
