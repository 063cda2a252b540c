/*
 * Builds file names, folder paths and a barcode header for tax declaration data, and finds
 * supplementary (KHBS) data files by the number at the end of their names.
 * GetDataFileNameExtend(periodInfo) builds a name suffix from the period type, menu ID and period
 * fields. The string overload joins such a suffix with the data folder, tax code, version and data
 * file name into a full .xml path. The KHBS lookups and GetSoLanKeKhai cut a full path at its last
 * backslash and underscores, then compare integer counters among the .xml files in the same
 * folder. GetMCT fills the shared WinSettings.KHBS list from a map XML, while GetMCT01 only
 * returns the matching Map node. Most methods log exceptions through HTKKFile.Log and return an
 * empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// Các hàm Win (WinFn --> WinFnProcess)
    /// </summary>
    public partial class WinFnProcess
    {
        #region "SYNEVEL Process"

        /// <summary>
        /// Trả extend data file name ToKhai (TH ToKhaiChinh, Lan1, Lan2, ...)
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <returns></returns>
        public static string GetDataFileNameExtend(HTKKPeriodInfo periodInfo)
        {
            // The result starts empty. Any exception below, such as a null field reaching Equals
            // or Replace, is caught and also gives an empty string.
            string res = "";
            try
            {
                // PT is set only for menu IDs in the special group below. For every other menu it
                // stays empty, so the concatenations that use it add nothing.
                string PT = "";
                string VersionXML = periodInfo.VersionXML;
                string Thang = periodInfo.Thang;
                string Ngay = periodInfo.Ngay;
                string Quy = periodInfo.Quy;
                string Nam = periodInfo.Nam;
                string maToKhai = periodInfo.menuID;

                // Dots are stripped from the version, so "2.1.0" becomes "210". A null or empty
                // version becomes empty, and names then end in a bare "_".
                VersionXML = !String.IsNullOrEmpty(VersionXML) ? VersionXML.Replace(".", "") : String.Empty;

                //- MaToKhai group thuộc tiểu mục Thu/KTN/Chi
                String MatokhaiTieuMucSpecial = "~98~92~08~40~42~44~M8~M9~K2~K3~J9~J8~J7~E2~E3~E4~E5~E6~E7~E9~D7~D8~D9~R9~R6~S1~S2~S3~S4~S5~S6~W3~S9~";
                // & PL (PL05-4/KHBS, PL05-6/KHBS, PL05-1/KHBS, PL03-1/KHBS, PL04-2/KHBS)
                String MatokhaiTieuMucSpecial_PL = "~J3~Q7~Q5~Q6~W1~";

                //- lấy gtri PHÂN TÁCH THU/KTN/Chi
                if (MatokhaiTieuMucSpecial.IndexOf("~" + periodInfo.menuID + "~") >= 0)
                {
                    // The group test wraps menuID in tildes, so a code matches only as a whole
                    // entry. TieuMucHachToanVal "1", "2" and "3" give "DT", "KTN" and "CD". Any
                    // other value leaves PT empty.
                    if (periodInfo.TieuMucHachToanVal.Equals("1")) PT = "DT";
                    else if (periodInfo.TieuMucHachToanVal.Equals("2")) PT = "KTN";
                    else if (periodInfo.TieuMucHachToanVal.Equals("3")) PT = "CD";
                }

                //- Tháng
                if (periodInfo.KieuKy == "M")
                {
                    // For a monthly period in the special group, the name begins with "_" plus
                    // DonViTinhMa only when that code is non-empty, followed by PT. For example,
                    // with no unit code, PT "DT" and VersionXML "210", the result is "DT_" + Thang
                    // + Nam + "_210". Menus outside the group get only Thang + Nam + "_" +
                    // VersionXML.
                    if (MatokhaiTieuMucSpecial.IndexOf("~" + periodInfo.menuID + "~") >= 0)
                    {
                        // R9 also inserts "_L" plus LanXuatBan before the month and year.
                        if (periodInfo.menuID == "R9")
                        {
                            res = (!String.IsNullOrEmpty(periodInfo.DonViTinhMa) ? "_" + periodInfo.DonViTinhMa : "")
                                + PT + "_L" + periodInfo.LanXuatBan + "_" + periodInfo.Thang + periodInfo.Nam + "_" + VersionXML;
                        }
                        else
                        {
                            res = (!String.IsNullOrEmpty(periodInfo.DonViTinhMa) ? "_" + periodInfo.DonViTinhMa : "")
                                + PT + "_" + periodInfo.Thang + periodInfo.Nam + "_" + VersionXML;
                        }
                    }
                    else
                        res = periodInfo.Thang + periodInfo.Nam + "_" + VersionXML;
                }
                //- Quý
                else if (periodInfo.KieuKy == "Q")
                {
                    // For a quarter with both TuThang and DenThang set, the slashes are removed
                    // from both ends of the range. Because a literal "0" precedes Quy, quarter "2"
                    // gives "Q02". Without a range, the fallbacks check A1, or X1 in the shared
                    // WinSettings.TTPeriodInfo.menuID rather than periodInfo, to build a year plus
                    // day-range name. Menus 10 and 67 drop the "Q", and all others get "Q0" + Quy
                    // + Nam.
                    if (!HTKKFormater.isNullString(periodInfo.TuThang) && !HTKKFormater.isNullString(periodInfo.DenThang))
                    {
                        // Only special-group menus get PT in front of the quarter.
                        if (periodInfo.menuID.Equals("42") || MatokhaiTieuMucSpecial.IndexOf("~" + periodInfo.menuID + "~") >= 0)
                            res = PT + "Q0" + periodInfo.Quy + periodInfo.Nam + "_" + periodInfo.TuThang.Replace("/", "") + "_" + periodInfo.DenThang.Replace("/", "")
                                + "_" + VersionXML;
                        else
                            res = "Q0" + periodInfo.Quy + periodInfo.Nam + "_" + periodInfo.TuThang.Replace("/", "") + "_" + periodInfo.DenThang.Replace("/", "")
                                + "_" + VersionXML;
                    }
                    else if (periodInfo.menuID.Equals("A1") || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                        res = periodInfo.Nam + "_" + periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                                + "_" + periodInfo.DonViTinhMa + "_" + VersionXML;
                    //- A1 có trường hợp OTP
                    else if (periodInfo.menuID.Equals("A1") || periodInfo.menuID.Equals("A3") || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                        res = "Q0" + periodInfo.Quy + periodInfo.Nam
                                + "_" + VersionXML;
                    else if (periodInfo.menuID.Equals("10") || periodInfo.menuID.Equals("67"))
                        res = "0" + periodInfo.Quy + periodInfo.Nam
                                + "_" + VersionXML;
                    else
                        res = "Q0" + periodInfo.Quy + periodInfo.Nam
                                + "_" + VersionXML;
                }
                //- Năm
                else if (periodInfo.KieuKy == "Y")
                {
                    // For a year period, these menus and the special group get the optional unit
                    // code, PT, the year and the month range. TuThang and DenThang are used here
                    // without a null check, so a missing range lands in the catch and the method
                    // returns an empty string.
                    if (periodInfo.menuID.Equals("93") || periodInfo.menuID.Equals("89") || periodInfo.menuID.Equals("44") || periodInfo.menuID.Equals("42") || MatokhaiTieuMucSpecial.IndexOf("~" + periodInfo.menuID + "~") >= 0) {
                        res = (!String.IsNullOrEmpty(periodInfo.DonViTinhMa) ? "_" + periodInfo.DonViTinhMa : "")
                            + PT + "_" + periodInfo.Nam + "_" + periodInfo.TuThang.Replace("/", "") + "_" + periodInfo.DenThang.Replace("/", "")
                          + "_" + VersionXML;
                    }
                    else if (periodInfo.menuID.Equals("95"))
                    {
                        // Menu 95 uses the SoLan counter as an "L" prefix instead of any date
                        // range.
                        res = "L" + periodInfo.SoLan + "_" + periodInfo.Nam
                          + "_" + VersionXML;
                    }
                    else if (!HTKKFormater.isNullString(periodInfo.TuThang) && !HTKKFormater.isNullString(periodInfo.DenThang))
                        res = periodInfo.Nam + "_" + periodInfo.TuThang.Replace("/", "") + "_" + periodInfo.DenThang.Replace("/", "")
                          + "_" + VersionXML;
                    else
                    {
                        // No month range is set, so the day range is used. Menu 78, or U9 in the
                        // shared WinSettings.MenuID, also appends DonViTinhMa. E8 puts the raw
                        // TieuMucHachToanVal first. 53, 83, K8, 03, N8 and the PL group use the
                        // plain day range. Any other menu gets only the year.
                        if (periodInfo.menuID.Equals("78") || WinSettings.MenuID.Equals("U9"))
                            res = periodInfo.Nam + "_" + periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                                + "_" + periodInfo.DonViTinhMa + "_" + VersionXML;
                        else if (periodInfo.menuID.Equals("53"))
                            res = periodInfo.Nam + "_" + periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                          + "_" + VersionXML;
                        else if (periodInfo.menuID.Equals("E8"))
                            res = periodInfo.TieuMucHachToanVal + "_" + periodInfo.Nam + "_" + periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                                + "_" + VersionXML;
                        else if (periodInfo.menuID.Equals("K8") || periodInfo.menuID.Equals("03") || periodInfo.menuID.Equals("N8") || MatokhaiTieuMucSpecial_PL.IndexOf("~" + periodInfo.menuID + "~") >= 0)
                            res = periodInfo.Nam + "_" + periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                                + "_" + VersionXML;
                        else if (periodInfo.menuID.Equals("83"))
                            res = periodInfo.Nam + "_" + periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                          + "_" + VersionXML;
                        else
                            res = periodInfo.Nam
                          + "_" + VersionXML;
                    }
                }
                //- Ngày
                else if (periodInfo.KieuKy == "D")
                {
                    //chung tu khau tru
                    if (!HTKKFormater.isNullString(periodInfo.LanXuatBan) && !HTKKFormater.isNullString(periodInfo.TieuMucHachToanVal))
                    {
                        // A daily period that has both LanXuatBan and TieuMucHachToanVal gets PT,
                        // then "_L" and the issue number, then Ngay + Thang + Nam. PT is empty
                        // unless menuID is in the special group, so the name may start with "_L".
                        res = PT + "_L" + periodInfo.LanXuatBan + "_" + periodInfo.Ngay + periodInfo.Thang + periodInfo.Nam + "_" + VersionXML;
                    }
                    //06/KK-TNCN
                    else if (HTKKFormater.isNullString(periodInfo.LanXuatBan) && !HTKKFormater.isNullString(periodInfo.TieuMucHachToanVal))
                    {
                        // Without LanXuatBan, the optional unit code and PT come before the day,
                        // month and year.
                        res = (!String.IsNullOrEmpty(periodInfo.DonViTinhMa) ? "_" + periodInfo.DonViTinhMa : "")
                            + PT + "_" + periodInfo.Ngay + periodInfo.Thang + periodInfo.Nam + "_" + VersionXML;
                    }
                    else if (periodInfo.menuID == "47" || periodInfo.menuID == "K7")
                    {
                        // Menus 47 and K7 add "CTDC" when the CTDC flag is true and "LNDC"
                        // otherwise. The final fallback below puts VersionXML straight after the
                        // year, with no underscore.
                        res = periodInfo.Ngay + periodInfo.Thang + periodInfo.Nam + "_" + (periodInfo.CTDC ? "CTDC" : "LNDC") + "_" + VersionXML;
                    }
                    else
                        res = periodInfo.Ngay + periodInfo.Thang + periodInfo.Nam + VersionXML;
                }
                //- Từ ngày đến ngày
                else if (periodInfo.KieuKy == "D_D")
                {
                    // A day-to-day range uses both dates with slashes removed. Any other KieuKy
                    // gives only "_" + VersionXML.
                    res = periodInfo.TuNgay.Replace("/", "") + "_" + periodInfo.DenNgay.Replace("/", "")
                      + "_" + VersionXML;
                }
                else
                    res = "_" + VersionXML;
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name, and an empty string is returned
                // as the failure signal.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                res = string.Empty;
            }
            return res;
        }
        
        /// <summary>
        /// Trả extend data file name
        /// </summary>
        /// <returns></returns>
        public static string GetDataFileNameExtend(string strDataFileNameSaveExtend, string strVersionXML, string strDataFile)
        {
            string strResult = string.Empty;
            try
            {
                // The HEADER file has a fixed name, DATAFILES\<mst>\HEADER.xml. Any other name is
                // DATAFILES\<mst>\<VERSION>_<strVersionXML>_<strDataFile>_<extend>.xml. When the
                // extend already starts with "_", the name gets two underscores in a row.
                if (strDataFile == "HEADER")
                    strResult = string.Format("{0}\\{1}\\{2}.xml", HTKKConfig.DATAFILES, WinSettings.HTKKHeaderInfo.mst, strDataFile);
                else
                    strResult = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + HTKKConfig.VERSION + "_" + strVersionXML + "_" + strDataFile + "_" + strDataFileNameSaveExtend + ".xml";
            }
            catch (Exception ex)
            {
                // A failure, for example if WinSettings.HTKKHeaderInfo is not set, is logged and
                // an empty path is returned.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Trả về các quý trong tháng
        /// </summary>
        /// <param name="strThang"></param>
        /// <returns></returns>
        public static List<string> GetQuyByThang(string strThang, string strNam)
        {
            // Each month key T_0001 to T_0012 maps to exactly one quarter key, Q_0001 to Q_0004,
            // with strNam appended. So "T_0005" with year "X" gives ["Q_0002X"].
            List<string> lst = new List<string>();
            switch (strThang)
            {
                // Months one to three map to quarter one.
                case "T_0001":
                    lst.Add("Q_0001" + strNam);
                    break;
                case "T_0002":
                    lst.Add("Q_0001" + strNam);
                    break;
                case "T_0003":
                    lst.Add("Q_0001" + strNam);
                    break;
                // Months four to six map to quarter two.
                case "T_0004":
                    lst.Add("Q_0002" + strNam);
                    break;
                case "T_0005":
                    lst.Add("Q_0002" + strNam);
                    break;
                case "T_0006":
                    lst.Add("Q_0002" + strNam);
                    break;
                // Months seven to nine map to quarter three.
                case "T_0007":
                    lst.Add("Q_0003" + strNam);
                    break;
                case "T_0008":
                    lst.Add("Q_0003" + strNam);
                    break;
                case "T_0009":
                    lst.Add("Q_0003" + strNam);
                    break;
                // Months ten to twelve map to quarter four.
                case "T_0010":
                    lst.Add("Q_0004" + strNam);
                    break;
                case "T_0011":
                    lst.Add("Q_0004" + strNam);
                    break;
                case "T_0012":
                    lst.Add("Q_0004" + strNam);
                    break;
                default:
                    // Any other key, including null, returns an empty list instead of throwing.
                    return lst;
            }
            return lst;
        }

        /// <summary>
        /// Trả về đường dẫn file mẫu in excel
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <returns></returns>
        public static string GetInterfaceTemplateExcel(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            string strResult = string.Empty;
            try
            {
                // The Excel input template is INTERFACE_TEMPLATES\Excel\HEADER.xls for the header.
                // Otherwise it is FolderName + "_" + the version without dots + ".xls", so folder
                // "F" with version "2.1.0" gives "F_210.xls".
                if (ToKhaiInfo.FolderName == "HEADER")
                    strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Excel\" + ToKhaiInfo.FolderName + ".xls";
                else
                    strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Excel\" + ToKhaiInfo.FolderName + "_" + ToKhaiInfo.VersionXML.Replace(".", "") + ".xls";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Trả đường dẫn file mẫu in xml KBS
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <returns></returns>
        public static string GetInterfaceTemplateKBSXml(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            string strResult = string.Empty;
            try
            {
                // Only the Xml template folder is returned, and ToKhaiInfo is not read.
                strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Xml\";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Trả về đường dẫn template in report excel
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <returns></returns>
        public static string GetReportTemplatesExcel(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            string strResult = string.Empty;
            try
            {
                // Same naming rule as the input template, but under REPORT_TEMPLATES, so each form
                // can have its own report layout.
                if (ToKhaiInfo.FolderName == "HEADER")
                    strResult = HTKKConfig.REPORT_TEMPLATES + @"\Excel\" + ToKhaiInfo.FolderName + ".xls";
                else
                    strResult = HTKKConfig.REPORT_TEMPLATES + @"\Excel\" + ToKhaiInfo.FolderName + "_" + ToKhaiInfo.VersionXML.Replace(".", "") + ".xls";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Trả về đường dẫn file mẫu validate excel
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <returns></returns>
        public static string GetInterfaceTemplateValidate(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            string strResult = string.Empty;
            try
            {
                // The path is identical to the one GetInterfaceTemplateExcel returns, so
                // validation reads the same workbook as input.
                if (ToKhaiInfo.FolderName == "HEADER")
                    strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Excel\" + ToKhaiInfo.FolderName + ".xls";
                else
                    strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Excel\" + ToKhaiInfo.FolderName + "_" + ToKhaiInfo.VersionXML.Replace(".", "") + ".xls";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Trả về đường dẫn file mẫu in xml
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <returns></returns>
        public static string GetInterfaceTemplateXml(HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            string strResult = string.Empty;
            try
            {
                // Both branches return the same Xml folder, so FolderName does not change the
                // result.
                if (ToKhaiInfo.FolderName == "HEADER")
                    strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Xml\";
                else
                    strResult = HTKKConfig.INTERFACE_TEMPLATES + @"\Xml\";
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Trả về header chuỗi barcode
        /// </summary>
        /// <param name="sttMaVach"></param>
        /// <param name="tongsomavach"></param>
        /// <returns></returns>
        public static string GetHeaderStringBarcode(string sttMaVach, string tongsomavach, HTKKPeriodInfo periodInfo)
        {
            // The header is a fixed-order concatenation, so field positions depend on the padding.
            // The first two characters are "aa" when LoaiToKhai is "C" and "bs" otherwise. Version
            // and MaToKhai are appended unpadded. The tax code is right-padded with spaces to 13
            // and the period right-padded with zeros to 6. Six characters from HTKKFile.GetSession
            // follow. The barcode number and total are left-padded with zeros to 3, so "7" becomes
            // "007"; padding never truncates longer values. Only LoaiToKhai comes from periodInfo,
            // and the other fields come from WinSettings.
            string strResult = string.Empty;
            try
            {
                //loại tờ khai
                if (periodInfo.LoaiToKhai.Equals("C")) strResult += "aa";
                else strResult += "bs";
                //phiên bản chứng từ
                strResult += WinSettings.ToKhaiInfo.Version;
                //mã tờ khai
                strResult += WinSettings.ToKhaiInfo.MaToKhai;
                //mã số thuế
                strResult += WinSettings.TTinChung.mst.PadRight(13, ' ');
                //kỳ tính thuế
                strResult += WinSettings.TTinChung.kyKKhai.PadRight(6, '0');
                //Generator ramdom
                strResult += HTKKFile.GetSession(6);
                //Số của barcode
                strResult += sttMaVach.PadLeft(3, '0');
                //Tổng số barcode
                strResult += tongsomavach.PadLeft(3, '0');
                //từ tháng
                strResult += WinSettings.HTKKHeaderInfo.NgayBatDauNamTaiChinh;
                //đến tháng
                strResult += WinSettings.ToKhaiInfo.StartDate;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null WinSettings field, yields an empty header.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }
        /// <summary>
        /// Tra filename KHBS lan truoc
        /// </summary>
        /// <param name="fullNameDataFileToKhaiChinh"></param>
        /// <returns></returns>
        public static string getfileNameLanTruoc_KHBS(string fullNameDataFileToKhaiChinh)
        {
            string strResult = string.Empty;
            try
            {
                // The folder is everything before the last backslash, and every .xml file in it is
                // a candidate.
                string folder = fullNameDataFileToKhaiChinh.Substring(0, fullNameDataFileToKhaiChinh.LastIndexOf('\\'));
                string[] fileList = Directory.GetFiles(folder, "*.xml");
                // Two underscore segments are cut from the end. "...\A_B_C_003.xml" leaves the
                // prefix "...\A_B", which still includes the folder, to match the full paths
                // GetFiles returns.
                string SubStringfileName = fullNameDataFileToKhaiChinh.Substring(0, fullNameDataFileToKhaiChinh.LastIndexOf('_'));
                SubStringfileName = SubStringfileName.Substring(0, SubStringfileName.LastIndexOf('_'));
                // After ".xml" is removed, the counter is the text after the last underscore. The
                // index from the unmodified string is still valid because only the tail shrank. In
                // the example this is "003".
                string SoLanKeKhai = fullNameDataFileToKhaiChinh.Replace(".xml", "").Substring(fullNameDataFileToKhaiChinh.LastIndexOf('_') + 1);
                for (int i = 0; i < fileList.Length; i++)
                {
                    if (fileList[i].IndexOf(SubStringfileName) >= 0)
                    {
                        string SoLanKeKhaiKBS = fileList[i].Replace(".xml", "").Substring(fileList[i].LastIndexOf('_') + 1);
                        // The earlier file is the one whose counter is exactly one less, so
                        // counter 3 matches a file ending "_002". A non-numeric counter makes
                        // int.Parse throw, and the method returns empty.
                        if (int.Parse(SoLanKeKhai) == (int.Parse(SoLanKeKhaiKBS) + 1))
                        {
                            // This returns the full path of the first match in GetFiles order.
                            strResult = fileList[i];
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }
        /// <summary>
        /// Tra filename KHBS
        /// </summary>
        /// <param name="fullNameDataFileToKhaiChinh"></param>
        /// <returns></returns>
        public static string getfileNameKHBS(string fullNameDataFileToKhaiChinh)
        {
            string strResult = string.Empty;
            try
            {
                // The path is parsed the same way as in getfileNameLanTruoc_KHBS.
                string folder = fullNameDataFileToKhaiChinh.Substring(0, fullNameDataFileToKhaiChinh.LastIndexOf('\\'));
                string[] fileList = Directory.GetFiles(folder, "*.xml");
                string SubStringfileName = fullNameDataFileToKhaiChinh.Substring(0, fullNameDataFileToKhaiChinh.LastIndexOf('_'));
                SubStringfileName = SubStringfileName.Substring(0, SubStringfileName.LastIndexOf('_'));
                string SoLanKeKhai = fullNameDataFileToKhaiChinh.Replace(".xml", "").Substring(fullNameDataFileToKhaiChinh.LastIndexOf('_') + 1);
                for (int i = 0; i < fileList.Length; i++)
                {
                    if (fileList[i].IndexOf(SubStringfileName) >= 0)
                    {
                        string SoLanKeKhaiKBS = fileList[i].Replace(".xml", "").Substring(fileList[i].LastIndexOf('_') + 1);
                        // Here the counters must be equal. If the input file is itself in the
                        // folder it passes this test, so it can be the result.
                        if (int.Parse(SoLanKeKhai) == int.Parse(SoLanKeKhaiKBS))
                        {
                            // This returns only the file name without ".xml", unlike the
                            // previous-issue lookup, which returns the full path.
                            strResult = Path.GetFileName(fileList[i]).Replace(".xml", "");
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                strResult = string.Empty;
            }
            return strResult;
        }

        /// <summary>
        /// Tra ve SoLanKeKhai
        /// </summary>
        /// <param name="fullNameDataFileToKhaiChinh"></param>
        /// <returns></returns>
        public static string GetSoLanKeKhai(string fullNameDataFileToKhaiChinh, string strFileNameExtend)
        {
            int iReturn = 0;
            try
            {
                string fileEach = "";

                string curNameDataFile = string.Empty;

                // FNameStand is the file name with its last underscore segment removed.
                // "bs_NAME_001.xml" gives "bs_NAME", and removing "bs_" below then leaves "NAME".
                string fileName = fullNameDataFileToKhaiChinh.Substring(fullNameDataFileToKhaiChinh.LastIndexOf('\\') + 1);
                string FNameStand = fileName.Substring(0, fileName.LastIndexOf('_'));

                // do terminal map data: 04_KHAI-THUE-TAI-NGUYEN-NUOC-TTg-HD21-bs_0500217001XX_30092016_001.xml
                if (FNameStand.Contains("bs_"))
                {
                    // Replace removes every case-sensitive "bs_", not only a leading one.
                    FNameStand = FNameStand.Replace("bs_", "");
                }

                string folder = fullNameDataFileToKhaiChinh.Substring(0, fullNameDataFileToKhaiChinh.LastIndexOf('\\'));
                string[] fileList = Directory.GetFiles(folder, "*.xml");

                for (int i = 0; i < fileList.Length; i++)
                {
                    fileEach = fileList[i].Substring(fileList[i].LastIndexOf('\\') + 1);
                    // A file qualifies only if its name starts with "BS" in any case and contains
                    // FNameStand after position 0, not at the very start. "BS3_NAME_001.xml"
                    // qualifies.
                    if ((fileEach.IndexOf(FNameStand) > 0) && (fileEach.Substring(0, 2).ToUpper().Equals("BS")))
                    {
                        // The counter is the text before the first underscore with every "BS"
                        // removed, so "BS3" becomes 3. The converted value is used only when it
                        // exceeds the running maximum.
                        String soLankeKhai = fileEach.Substring(0, fileEach.IndexOf('_'));
                        soLankeKhai = soLankeKhai.ToUpper();
                        soLankeKhai = soLankeKhai.Replace("BS", "");
                        int iFileSaved = ConvertHelpers.ConvertToInt(soLankeKhai, 0);
                        if (iReturn < iFileSaved) iReturn = iFileSaved;
                    }

                }
            }
            catch (Exception ex)
            {
                // On an exception the highest counter found so far is returned. With no matching
                // files the result is "0".
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return iReturn.ToString();
        }

        /// <summary>
        /// Hien thi tu map
        /// </summary>
        /// <param name="pathFile"></param>
        /// <param name="IDTokhai"></param>
        public static void GetMCT(string pathFile, string IDTokhai)
        {
            // Load and the attribute reads have no catch, so a missing file, a Map without ID, or
            // a child without CellID, MCT, Caption or DieuChinhTang throws to the caller.
            XmlDocument doc = new XmlDocument();
            doc.Load(pathFile);
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes("/Root/Map");
            for (int i = 0; i < nodeList.Count; i++)
            {                
                // WinSettings.KHBS is replaced on every Map visited. If no Map matches, the shared
                // list ends up empty rather than keeping earlier contents.
                WinSettings.KHBS = new List<HTKKCMCKHBS>();
                // Only a Map whose ID equals IDTokhai and that has no "type" attribute is used.
                // The loop stops after the first such Map.
                if ((IDTokhai == nodeList[i].Attributes["ID"].Value) && (nodeList[i].Attributes["type"] == null))
                {
                    foreach (XmlNode node in nodeList[i])
                    {
                        HTKKCMCKHBS cellKkhai = new HTKKCMCKHBS();
                        string fisthString = node.Attributes["CellID"].Value;
                        // CellID is column letters and row number joined by "_". For "C_12", the
                        // column index comes from HTKKFile.ColumnLettersToIndex("C") and the row
                        // is 12.
                        var cells = fisthString.Split(new[] { "_" }, StringSplitOptions.None);

                        cellKkhai.Cell.ColIndex = HTKKFile.ColumnLettersToIndex(cells[0]);
                        cellKkhai.Cell.RowIndex = Convert.ToInt32(cells[1]);
                        cellKkhai.MaChiTieu = node.Attributes["MCT"].Value;
                        cellKkhai.TenChiTieu = node.Attributes["Caption"].Value;
                        cellKkhai.DieuChinhTang = node.Attributes["DieuChinhTang"].Value;
                        WinSettings.KHBS.Add(cellKkhai);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Hien thi tu map
        /// </summary>
        /// <param name="pathFile"></param>
        /// <param name="IDTokhai"></param>
        public static XmlNode GetMCT01(string pathFile, string IDTokhai)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(pathFile);
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes("/Root/Map");
            // This uses the same match rule as GetMCT, without touching WinSettings.KHBS. The
            // first matching Map node is returned, or null if none matches.
            XmlNode x = nodeList.Cast<XmlNode>().FirstOrDefault(n => (IDTokhai == n.Attributes["ID"].Value) && (n.Attributes["type"] == null));
            return x != null ? x : null;                        
        }

        #endregion

    }
}
