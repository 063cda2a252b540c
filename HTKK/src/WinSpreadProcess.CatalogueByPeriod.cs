/*
 * Works out the date range of the current declaration period from the static
 * WinSettings.TTPeriodInfo and uses it to choose which catalogue XML files apply, then loads those
 * catalogues into id-to-name dictionaries. getTuNgayDenNgay turns the period kind ("M", "Y", "D",
 * "Q") into a start/end pair. GetCatalogueFileNameNew and GetPathDmGiaTinh scan Menu.xml or
 * HieuLucBangGia.xml for entries whose validity window overlaps that pair. GetDanhMuc asks
 * isGetDmMoi whether a function name should use that period-based lookup or a fixed file chosen by
 * name, and DMKhoangSan and DMPHLPNG are further loaders built on the same settings. All state is
 * read from WinSettings, apart from two keys written into TTPeriodInfo.dicVar, and the XML files
 * are opened by paths relative to the working directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using HTKKDanhmuc;
using HTKKSerializer;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
using System.IO;
using System.Globalization;

namespace HTKK
{
    /// <summary>
    /// Cac ham dung chung
    /// </summary>
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Returns a two-element array holding the period's start (index 0) and end (index 1), read
        /// from TTPeriodInfo according to kieuKy. Any parse failure is logged and turns into a null
        /// result, so every caller has to test for null before indexing.
        /// </summary>
        public static DateTime[] getTuNgayDenNgay(string kieuKy)
        {
            // For a kieuKy other than the four handled below, both elements keep the default
            // DateTime value and the array is still returned.
            DateTime[] DATE_KY_KE_KHAI = new DateTime[2] ;
            try
            {
                DateTime date;
                string tungay = "";
                string nam = WinSettings.TTPeriodInfo.Nam;
                if (kieuKy == "M")
                {
                    //Thang
                    string thang = WinSettings.TTPeriodInfo.Thang;
                    // Monthly period: the start is day 1 of Thang/Nam, parsed with the same fixed
                    // "dd/MM/yyyy" pattern that is used throughout this class.
                    date = DateTime.ParseExact("01/" + thang + "/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DATE_KY_KE_KHAI[0] = date;
                    // Last day of the month is found by going to day 1, adding one month and
                    // stepping back one day, so month lengths and leap years need no table; for
                    // month 4 this gives day 30 of month 4.
                    DateTime newDate = new DateTime(date.Year, date.Month, 1);
                    newDate = newDate.AddMonths(1);
                    date = newDate.AddDays(-1);
                    DATE_KY_KE_KHAI[1] = date;
                }
                else if (kieuKy == "Y")
                {
                    // Nam
                    tungay = WinSettings.TTPeriodInfo.TuNgay;
                    // Yearly start falls back in order: the full TuNgay date, then TuThang (a
                    // "MM/yyyy" value given day 1), then the first day of month 1 of Nam.
                    if (!HTKKFormater.isNullString(tungay))
                    {
                        date = DateTime.ParseExact(tungay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        tungay = WinSettings.TTPeriodInfo.TuThang;
                        if (!HTKKFormater.isNullString(tungay))
                        {
                            date = DateTime.ParseExact("01/" + tungay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        }
                        else
                        {
                            date = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture); 
                        }
                    }
                    DATE_KY_KE_KHAI[0] = date;

                    // Yearly end falls back the same way: the DenNgay date, then the last day of
                    // the DenThang month, then the last day of month 12 of Nam.
                    tungay = WinSettings.TTPeriodInfo.DenNgay;
                    if (!HTKKFormater.isNullString(tungay))
                    {
                        date = DateTime.ParseExact(tungay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        tungay = WinSettings.TTPeriodInfo.DenThang;
                        if (!HTKKFormater.isNullString(tungay))
                        {
                            date = DateTime.ParseExact("01/" + tungay, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                            DateTime newDate = new DateTime(date.Year, date.Month, 1);
                            newDate = newDate.AddMonths(1);
                            date = newDate.AddDays(-1);
                        }
                        else
                        {
                            // Month 12 plus one month rolls into the next year, and stepping back
                            // one day lands on day 31 of month 12.
                            date = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                            DateTime newDate = new DateTime(date.Year, date.Month, 1);
                            newDate = newDate.AddMonths(1);
                            date = newDate.AddDays(-1);
                        }
                    }
                    DATE_KY_KE_KHAI[1] = date;
                }
                else if (kieuKy == "D")
                {
                    //Ngay
                    string ngay = WinSettings.TTPeriodInfo.Ngay;
                    string thang = WinSettings.TTPeriodInfo.Thang;
                    // A daily period starts and ends on the same date, built from Ngay, Thang and
                    // Nam.
                    date = DateTime.ParseExact(ngay + "/" + thang + "/" + nam, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DATE_KY_KE_KHAI[0] = date;
                    DATE_KY_KE_KHAI[1] = date;
                }
                else if (kieuKy == "Q")
                {
                    //Quy
                    if (!HTKKFormater.isNullString(WinSettings.TTPeriodInfo.TuNgay) && !HTKKFormater.isNullString(WinSettings.TTPeriodInfo.DenNgay))
                    {
                        date = DateTime.ParseExact(WinSettings.TTPeriodInfo.TuNgay,
                                    "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DATE_KY_KE_KHAI[0] = date;
                        date = DateTime.ParseExact(WinSettings.TTPeriodInfo.DenNgay,
                                    "dd/MM/yyyy", CultureInfo.CurrentCulture);
                        DATE_KY_KE_KHAI[1] = date;
                    }
                    else
                    {
                        string quy = WinSettings.TTPeriodInfo.Quy;
                        date = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(quy, 0), ConvertHelpers.ConvertToInt(nam, 0), 1, 1);
                        DATE_KY_KE_KHAI[0] = date;
                        date = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(quy, 0), ConvertHelpers.ConvertToInt(nam, 0), 1, 1);
                        DATE_KY_KE_KHAI[1] = date;
                    }
                    
                }
                return DATE_KY_KE_KHAI;
            }
            catch (Exception ex)
            {
                // Logs under the method's own name and returns null instead of rethrowing, unlike
                // the two path builders below.
                HTKKFile.Log(
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        ex);
                return null;
            }
        }

        /// <summary>
        /// Loads Menu.xml, takes the Menu element whose ID equals menuId and walks its child
        /// entries. It keeps those whose StartDate/EndDate window overlaps the period and returns
        /// one PathDm per kept entry. indexValidityChild picks which child element of each entry
        /// supplies the InterfaceIni value.
        /// </summary>
        public static List<PathDm> GetCatalogueFileNameNew(DateTime dtPeriod, string menuId, string kieuKy, int indexValidityChild)
        {
            try
            {
                List<PathDm> lstPath = new List<PathDm>();
                string strPathMenu = "Menu.xml";
                int nam = dtPeriod.Year;

                XmlDocument doc = new XmlDocument();
                doc.Load(strPathMenu);

                // The XPath is built by string concatenation. When no Menu matches, rootDanhMuc is
                // null and the foreach below throws, which ends in the log-and-rethrow handler.
                XmlNode rootDanhMuc = doc.SelectSingleNode("Root/Menu[@ID='" + menuId + "']");
                //Date[] : 0:Tu ngay, 1: Den ngay
                DateTime[] DATE_KY_KE_KHAI = getTuNgayDenNgay(kieuKy);
                //luu thong tin ngay ky ke khai day jfree vao business
                if (WinSettings.TTPeriodInfo.dicVar.ContainsKey("DATE_KY_KE_KHAI"))
                {
                    WinSettings.TTPeriodInfo.dicVar.Remove("DATE_KY_KE_KHAI");
                }
                WinSettings.TTPeriodInfo.dicVar.Add("DATE_KY_KE_KHAI", DATE_KY_KE_KHAI);
                // Returning null here is distinct from returning an empty list, which means that
                // no entry overlapped the period.
                if (DATE_KY_KE_KHAI == null) return null;
                foreach (XmlNode node in rootDanhMuc)
                {
                    // StartDate must be present. Entries with a missing or empty EndDate are
                    // skipped entirely, so open-ended entries are never selected here.
                    string startDate = node.Attributes["StartDate"].Value;
                    string endDate = node.Attributes["EndDate"] != null ? node.Attributes["EndDate"].Value : null;
                    if (HTKKFormater.isNullString(endDate))
                    {
                        continue;
                    }
                    
                    DateTime dtStartDate = DateTime.ParseExact(startDate,
                        "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtEndDate = DateTime.ParseExact(endDate,
                        "dd/MM/yyyy", CultureInfo.CurrentCulture);

                    // Special case for MenuID "77": when the declared year equals the year of the
                    // fixed cutoff date and the entry starts on or after that cutoff, the entry is
                    // taken without the overlap test. This makes every post-cutoff entry of that
                    // year count for a yearly declaration.
                    if ((WinSettings.MenuID == "77" && ConvertHelpers.ToNumber(WinSettings.TTPeriodInfo.Nam, ".") == DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", CultureInfo.CurrentCulture).Year && dtStartDate >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", CultureInfo.CurrentCulture)))
                    {
                        // Post-cutoff entries produce the four-part PathDm. These are the child's
                        // InterfaceIni, the entry's own DataFile under ../InterfaceIni, its copy
                        // under ../DataFiles/<mst>, and the price-table file names from
                        // GetPathDmGiaTinh for "100_14".
                        string validityInterfaceIni = node.ChildNodes[indexValidityChild].Attributes["InterfaceIni"].Value;
                        string validityPath = "../InterfaceIni/" + node.Attributes["DataFile"].Value;
                        List<string> pathGiaTinhDm = GetPathDmGiaTinh(DateTime.ParseExact(startDate,
                                                                                "dd/MM/yyyy", CultureInfo.CurrentCulture)
                                                                      , "100_14", kieuKy, indexValidityChild);
                        string dataFilePath = "../DataFiles/" + WinSettings.HTKKHeaderInfo.mst + "/" + node.Attributes["DataFile"].Value;
                        lstPath.Add(new PathDm(validityInterfaceIni, validityPath, dataFilePath, pathGiaTinhDm));
                    }
                    else
                    {
                        //So sanh ngay
                        if ((DATE_KY_KE_KHAI[0] >= dtStartDate && DATE_KY_KE_KHAI[0] <= dtEndDate) || (dtStartDate >= DATE_KY_KE_KHAI[0] && dtStartDate <= DATE_KY_KE_KHAI[1]))
                        {
                            //Lay danh mục theo kỳ 
                            if (dtStartDate >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", CultureInfo.CurrentCulture))
                            {
                                string validityInterfaceIni = node.ChildNodes[indexValidityChild].Attributes["InterfaceIni"].Value;
                                string validityPath = "../InterfaceIni/" + node.Attributes["DataFile"].Value;
                                List<string> pathGiaTinhDm = GetPathDmGiaTinh(DateTime.ParseExact(startDate,
                                                                                        "dd/MM/yyyy", CultureInfo.CurrentCulture)
                                                                              , "100_14", kieuKy, indexValidityChild);
                                string dataFilePath = "../DataFiles/" + WinSettings.HTKKHeaderInfo.mst + "/" + node.Attributes["DataFile"].Value;
                                lstPath.Add(new PathDm(validityInterfaceIni, validityPath, dataFilePath, pathGiaTinhDm));
                            }
                            // Hieu luc TT40 KL dmuc hang hoa DV trong ky moi 
                            else
                            {
                                // For MenuID "77", pre-cutoff entries are used only when the
                                // declared year is before the cutoff year. In the cutoff year only
                                // the special branch above contributes entries for that menu.
                                if (WinSettings.MenuID == "77")
                                {
                                    if (ConvertHelpers.ToNumber(WinSettings.TTPeriodInfo.Nam, ".") < DateTime.ParseExact("01/10/2019", "dd/MM/yyyy", CultureInfo.CurrentCulture).Year)
                                    {
                                        string validityInterfaceIni = node.ChildNodes[indexValidityChild].Attributes["InterfaceIni"].Value;
                                        string path = "../DataFiles/" + WinSettings.HTKKHeaderInfo.mst + "/" + node.ChildNodes[indexValidityChild].Attributes["DataFile"].Value + ".xml";
                                        lstPath.Add(new PathDm(validityInterfaceIni, path));
                                    }
                                }
                                else
                                {
                                    string validityInterfaceIni = node.ChildNodes[indexValidityChild].Attributes["InterfaceIni"].Value;
                                    string path = "../DataFiles/" + WinSettings.HTKKHeaderInfo.mst + "/" + node.ChildNodes[indexValidityChild].Attributes["DataFile"].Value + ".xml";
                                    lstPath.Add(new PathDm(validityInterfaceIni, path));
                                }
                            }
                        }
                    }                    
                }
                return lstPath;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike getTuNgayDenNgay, failures here are logged and then rethrown to the
                // caller.
                throw ex;
            }
           
        }

        /// <summary>
        /// lay dm gia tinh
        /// </summary>
        /// <param name="dateStart"></param>
        /// <param name="menuId"></param>
        /// <param name="kieuKy"></param>
        public static List<string> GetPathDmGiaTinh(DateTime dateStart, string menuId, string kieuKy, int indexValidityChild)
        {
            List<string> lstPath = new List<string>();
            try
            {
                string strPathMenu = "Menu.xml";
                if (menuId.Equals("100_14"))
                {
                    strPathMenu = "HieuLucBangGia.xml";
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(strPathMenu);

                XmlNode rootDanhMuc = doc.SelectSingleNode("Root/Menu[@ID='" + menuId + "']");
                if (menuId.Equals("100_14"))
                {
                    // Substring(0, 3) throws when maCQTCapCuc is shorter than three characters,
                    // which reaches the rethrowing handler below.
                    rootDanhMuc = doc.SelectSingleNode("Root/Map[@ID='" + WinSettings.HTKKHeaderInfo.maCQTCapCuc.Substring(0, 3) + "']");
                }
                //Date[] : 0:Tu ngay, 1: Den ngay
                DateTime[] DATE_KY_KE_KHAI = getTuNgayDenNgay(kieuKy);
                if (DATE_KY_KE_KHAI == null) return null;
                foreach (XmlNode node in rootDanhMuc)
                {
                    DateTime dtStartDate = new DateTime();
                    string startDate = node.Attributes["StartDate"].Value;
                    string endDate = node.Attributes["EndDate"] != null ? node.Attributes["EndDate"].Value : null;
                    // As in GetCatalogueFileNameNew, entries without an EndDate are ignored.
                    if (HTKKFormater.isNullString(endDate))
                    {
                        continue;
                    }
                    DateTime dtEndDate = DateTime.ParseExact(endDate,
                        "dd/MM/yyyy", CultureInfo.CurrentCulture);

                    dtStartDate = DateTime.ParseExact(startDate,
                        "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    //So sanh ngay
                    //QO=Quy ke khai, NO=VBHL
                    //QO=============QO===VBHL
                    if ((DATE_KY_KE_KHAI[0] >= dtStartDate && DATE_KY_KE_KHAI[0] <= dtEndDate) || (dtStartDate >= DATE_KY_KE_KHAI[0] && dtStartDate <= DATE_KY_KE_KHAI[1]))
                    {
                        // Entries with too few child elements for indexValidityChild are skipped
                        // quietly here. GetCatalogueFileNameNew indexes the child without this
                        // check.
                        if (node.ChildNodes.Count > indexValidityChild)
                        {
                            string validityInterfaceIni = node.ChildNodes[indexValidityChild].Attributes["InterfaceIni"].Value;

                            // Inserts "_<3-char code>_<StartDate without slashes>" before ".xml".
                            // For example, "X.xml" with code "ABC" and StartDate "dd/MM/yyyy"
                            // becomes "X_ABC_ddMMyyyy.xml". Replace affects every ".xml"
                            // occurrence in the name, not just the extension.
                            lstPath.Add(validityInterfaceIni.Replace(".xml", "_" + WinSettings.HTKKHeaderInfo.maCQTCapCuc.Substring(0, 3) + "_" + startDate.Replace("/", "") + ".xml"));
                        }
                    }                   
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return lstPath;
        }

        /// <summary>
        /// Builds a reference date dtPeriod from the period kind, then loads the catalogue named by
        /// nameFunction. If isGetDmMoi says so, the catalogue comes from the period-based Menu.xml
        /// lookup; otherwise it comes from a file chosen by name, where a copy under
        /// DATAFILES\&lt;mst&gt; takes precedence. Any exception yields null.
        /// </summary>
        public static Dictionary<string, string> GetDanhMuc(string nameFunction)
        {
            try
            {
                Dictionary<string, string> danhMuc = new Dictionary<string, string>();
                DateTime dtPeriod;
                string strDate = "";

                // dtPeriod's month: Thang for daily and monthly periods, 12 for yearly, the first
                // month of the quarter for quarterly, and 1 for any other kind or an empty Quy.
                int month = 1;
                if (WinSettings.TTPeriodInfo.KieuKy == "D")
                {
                    month = int.Parse(WinSettings.TTPeriodInfo.Thang);
                    // For daily periods strDate first holds TuNgay, which becomes dtPeriod below.
                    // The same variable is later reused to hold the catalogue file path.
                    strDate = WinSettings.TTPeriodInfo.TuNgay;
                }
                else if (WinSettings.TTPeriodInfo.KieuKy == "M")
                {
                    month = int.Parse(WinSettings.TTPeriodInfo.Thang);
                }
                else if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    month = 12;
                }
                else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                {
                    if (!HTKKFormater.isNullString(WinSettings.TTPeriodInfo.Quy))
                        month = GeneralFunctions.QuarterToFirstMonth(ConvertHelpers.ConvertToInt(
                            WinSettings.TTPeriodInfo.Quy, 0));
                    else
                        month = 1;


                }
                int year = int.Parse(WinSettings.TTPeriodInfo.Nam);
                if (!HTKKFormater.isNullString(strDate))
                {
                    dtPeriod = DateTime.ParseExact(strDate,
                        "dd/MM/yyyy", CultureInfo.CurrentCulture);
                }
                else
                {
                    // Without a TuNgay, dtPeriod is day 1 of the chosen month of Nam.
                    dtPeriod = new DateTime(year, month, 1);
                }

                if (isGetDmMoi(dtPeriod, nameFunction))
                {
                    // The IS_DM_MOI flag is added only once and is not removed in this class, so
                    // it stays set for later calls on the same period info.
                    if (!WinSettings.TTPeriodInfo.dicVar.ContainsKey("IS_DM_MOI")) WinSettings.TTPeriodInfo.dicVar.Add("IS_DM_MOI", "1");

                    // Menu "100_7" is the default. "100_13" is used for GetDMKSBVMT or MenuID
                    // "86"/"87". The two special-consumption functions read the second child
                    // element (index 1) of each menu entry.
                    string menuId = "100_7";
                    int indexValidityChild = 0;
                    if (nameFunction == "GetDMKSBVMT" || WinSettings.MenuID == "86" || WinSettings.MenuID == "87")
                    {
                        menuId = "100_13";
                    }
                    if (nameFunction == "GetDMThueTieuThuDB" || nameFunction == "GetDichVuThueTieuThuDB")
                    {
                        indexValidityChild = 1;
                    }
                    List<PathDm> lstPath = GetCatalogueFileNameNew(dtPeriod, menuId
                                                                   , WinSettings.TTPeriodInfo.KieuKy, indexValidityChild);
                    danhMuc = WinDoWorkEvent.GetCatalogueNew(lstPath, nameFunction);
                }
                else
                {
                    // catalogue stays empty unless strDate turns out to be a backslash path ending
                    // in ".xml". In that case it receives the bare file name used for the
                    // DATAFILES lookup.
                    string catalogue = "";
                    if (nameFunction == "GetDMHoaDon")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_loai_HD.xml";
                    else if (nameFunction == "GetDMHoaDonDT")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_loai_HDDT.xml";
                    else if (nameFunction == "GetHTHoaDon"
                        || nameFunction == "GetDMThueBVMT"
                        || nameFunction == "GetDMThan"
                        || nameFunction == "GetDMXangDau"
                        || nameFunction == "GetDMNhomNganhNgheKD"
                        || nameFunction == "GetDMHopDong"
                        || nameFunction == "GetDMHopDong1"
                        || nameFunction == "GetDMMucDich"
                        || nameFunction == "GetDMTrangThai"
                        || nameFunction == "GetDMGhiChu"
                        || nameFunction == "GetPhuongXaTheoCQT"
                        || nameFunction == "GetDMMo")
                        strDate = "";
                    else if (nameFunction == "GetDMNganhNgheKD")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_nganhnghe.xml";
                    else if (nameFunction == "GetDMBienLaiPhi")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_loai_BLP.xml";
                    else if (nameFunction == "GetDMDonVi")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_29122007_2.xml";
                    else if (nameFunction == "GetDMTTDBDonVi")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_29122007.xml";
                    else if (nameFunction == "GetDMLoaiThongTinThayDoi")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_loai_ThongTinThayDoi.xml";
                    else if (nameFunction == "GetDMLoaiThongTinThayDoiBLP")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_loai_ThongTinThayDoiBLP.xml";
                    else if (nameFunction == "GetDMMucLePhiMonBaiCT22")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_Muc_Phi_Mon_Bai_ct22.xml";
                    else if (nameFunction == "GetDMMucLePhiMonBaiCT23")
                        strDate = HTKKConfig.INTERFACE_INI + "\\Catalogue_Muc_Phi_Mon_Bai_ct23.xml";
                    else if (nameFunction == "GetDMThueTieuThuDB" || nameFunction == "GetDichVuThueTieuThuDB")
                        strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[1];
                    else
                    {
                        // For yearly declarations in certain years, the name from
                        // GetCatalogueFileName is turned into a year-end variant by text
                        // replacement. The replacement changes nothing if the returned name does
                        // not contain the searched text.
                        if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                        {
                            string strNam = WinSettings.TTPeriodInfo.Nam;
                            if (strNam.Equals("2008"))
                            {
                                strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                                                .Replace("Catalogue_052008_01"
                                                                                         , "CatalogueQTTN_2008_01");
                            }
                            else if (strNam.Equals("2010"))
                            {
                                strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                                                .Replace("Catalogue_072010_01"
                                                                                         , "CatalogueQTTN_2010_01");
                            }
                            else if (strNam.Equals("2014"))
                            {
                                strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                                                .Replace("Catalogue_022014_01"
                                                                                         , "CatalogueQTTN_2014_01");
                            }
                            else if (strNam.Equals("2016"))
                            {
                                strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                                                .Replace("Catalogue_072016_01"
                                                                                         , "CatalogueQTTN_2016_01");
                            }
                            else if (strNam.Equals("2019"))
                            {
                                // For year "2019" a file is set only for MenuID "77" or "87", and
                                // only when the end date is in the cutoff year and not after the
                                // cutoff. In every other 2019 case strDate stays empty.
                                if (WinSettings.MenuID == "77" || WinSettings.MenuID == "87")
                                {
                                    DateTime denNgay;
                                    string strDenNgay = WinSettings.TTPeriodInfo.DenNgay;
                                    if (!HTKKFormater.isNullString(strDenNgay))
                                    {
                                        denNgay = DateTime.ParseExact(strDenNgay,
                                           "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                    }
                                    else
                                    {
                                        strDenNgay = WinSettings.TTPeriodInfo.DenThang;
                                        // DenThang is the fallback when DenNgay is empty. If both
                                        // are empty, ParseExact throws and the method returns
                                        // null.
                                        denNgay = DateTime.ParseExact("01/" + strDenNgay,
                                          "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                        denNgay = new DateTime(denNgay.Year, denNgay.Month, 1).AddMonths(1).AddDays(-1);
                                    }

                                    var ngayUpdateVang = DateTime.ParseExact("01/10/2019",
                                                        "dd/MM/yyyy", CultureInfo.CurrentCulture);
                                    // Because of the year check, the condition holds for end dates
                                    // from the start of the cutoff year up to and including the
                                    // cutoff date itself.
                                    if (denNgay.Year >= ngayUpdateVang.Year && denNgay <= ngayUpdateVang)
                                    {
                                        // This path uses forward slashes, so the backslash test
                                        // below fails and the file is loaded directly from strDate
                                        // rather than from DATAFILES.
                                        strDate = "../InterfaceIni/" + "Catalogue_012019_01.xml";
                                    }
                                }
                            }
                            else
                            {
                                strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                            }
                        }
                        else
                        {
                            strDate = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                        }
                    }

                    // Takes the text after the last backslash. For example, INTERFACE_INI +
                    // "\\Catalogue_loai_HD.xml" gives "Catalogue_loai_HD.xml".
                    if (strDate.EndsWith(".xml") && strDate.IndexOf("\\") > -1)
                    {
                        catalogue = strDate.Split('\\')[strDate.Split('\\').Length - 1];
                    }
                    // A taxpayer-specific copy under DATAFILES\<mst> wins over the file named in
                    // strDate. When catalogue is empty this points at the folder, so File.Exists
                    // is false and strDate is used.
                    string fileName = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + catalogue;
                    if (File.Exists(fileName))
                        danhMuc = WinDoWorkEvent.GetCatalogue(fileName, nameFunction);
                    else
                        danhMuc = WinDoWorkEvent.GetCatalogue(strDate, nameFunction);
                }

                return danhMuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// <summary>
        /// Kiem tra xem co lay danh muc moi khong
        /// </summary>
        /// <param name="dtPeriod">Ky tinh thue</param>
        /// <param name="nameFunction">Ten funtion</param>
        /// <returns></returns>
        public static bool isGetDmMoi(DateTime dtPeriod, string nameFunction)
        {
            bool isLayMoi = false;
            if (nameFunction != "GetDMKhoangSan"
                && nameFunction != "GetDMKSBVMT"
                && nameFunction != "GetDMThueTieuThuDB"
                && nameFunction != "GetDichVuThueTieuThuDB"
                && nameFunction != "23")
                return false;
            //Mốc thời gian so sánh
            DateTime mocSS = DateTime.ParseExact("01/10/2019", "dd/MM/yyyy",
                                        CultureInfo.CurrentCulture);

            //Tờ khai theo tháng, ngày cuối
            string denNgay = WinSettings.TTPeriodInfo.DenThang;

            if (HTKKFormater.isNullString(denNgay))
            {
                //Tờ khai theo ngày
                denNgay = WinSettings.TTPeriodInfo.DenNgay;
            }
            else
            {
                denNgay = "01/" + denNgay;
            }

            // Also catches an empty DenNgay after an empty DenThang.
            if (HTKKFormater.isNullString(denNgay))
            {
                //Tờ khai theo năm 1/1/xxxx
                denNgay = "01/01/" + WinSettings.TTPeriodInfo.Nam;
            }

            DateTime denNgayTkhai = DateTime.ParseExact(denNgay, "dd/MM/yyyy",
                                        CultureInfo.CurrentCulture);

            DateTime tuNgayTkhai;
            // Yearly: the end date is moved to the last day of its month. For example, a DenThang
            // in month 12 ends on day 31.
            if (WinSettings.TTPeriodInfo.KieuKy == "Y")
            {
                //Theo năm
                var ngaycuoinam = new DateTime(denNgayTkhai.Year, denNgayTkhai.Month, 1);
                ngaycuoinam = ngaycuoinam.AddMonths(1);
                denNgayTkhai = ngaycuoinam.AddDays(-1);

                // dtPeriod from GetDanhMuc is month 12 of Nam for yearly periods. So MenuID "77"
                // in the cutoff year always takes the new catalogue, whatever its end date.
                if (WinSettings.MenuID == "77" && dtPeriod.Year == mocSS.Year)
                {
                    return true;
                }

                // Yearly: any later year qualifies. In the cutoff year itself, the end date must
                // be on or after the cutoff.
                if ((dtPeriod.Year > mocSS.Year) || (dtPeriod.Year >= mocSS.Year && denNgayTkhai >= mocSS))
                    return true;
            }
            else if (WinSettings.TTPeriodInfo.KieuKy == "M")
            {
                // Monthly: in the cutoff year, the month must be at or after the cutoff month and
                // the end date (day 1 of DenThang, not moved to month end) must be on or after the
                // cutoff. Without DenThang or DenNgay the end falls back to day 1 of the year, so
                // months within the cutoff year then return false.
                if ((dtPeriod.Year > mocSS.Year) ||
                    (dtPeriod.Year >= mocSS.Year && dtPeriod.Month >= mocSS.Month && denNgayTkhai >= mocSS))
                    return true;
            }
            else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
            {
                // Quarterly needs TuNgay. This method has no handler, so an empty or malformed
                // value throws out to GetDanhMuc, which then returns null.
                tuNgayTkhai = DateTime.ParseExact(WinSettings.TTPeriodInfo.TuNgay, "dd/MM/yyyy",
                                        CultureInfo.CurrentCulture);

                // A quarter qualifies if it spans the cutoff or starts after it.
                if ((tuNgayTkhai <= mocSS && denNgayTkhai >= mocSS) || tuNgayTkhai > mocSS)
                    return true;
            }
            else
            {
                // Other kinds, such as daily, compare dtPeriod itself with the cutoff date.
                if (dtPeriod >= DateTime.ParseExact("01/10/2019", "dd/MM/yyyy",
                                        CultureInfo.CurrentCulture))
                    return true;
            }

            return isLayMoi;
        }

        /// <summary>
        /// With a function name, delegates to GetDanhMuc. Without one, it opens the catalogue file
        /// chosen by GetCatalogueFileName for the period and returns the id/name pairs of the Cell
        /// entries flagged as included. Any exception yields null.
        /// </summary>
        public static Dictionary<string, string> DMKhoangSan(string nameFunction = "")
        {
            try
            {
                Dictionary<string, string> danhMuc = new Dictionary<string, string>();
                if (!HTKKFormater.isNullString(nameFunction))
                {
                    danhMuc = WinSpreadProcess.GetDanhMuc(nameFunction);
                }
                else
                {
                    string diaChi = HTKKConfig.INTERFACE_INI
                                        + "\\Catalogue_042010_01.xml";

                    // Month stays 0 for kinds other than M, Q and Y. new DateTime then throws for
                    // month 0, so those kinds return null.
                    int month = 0;
                    if (WinSettings.TTPeriodInfo.KieuKy == "M")
                    {
                        month = int.Parse(WinSettings.TTPeriodInfo.Thang);
                    }
                    else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                    {
                        // Quarter to first month: quarter 3 gives 3*3-2 = 7.
                        month = int.Parse(WinSettings.TTPeriodInfo.Quy) * 3 - 2;
                    }
                    else if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                    {
                        month = 12;
                    }
                    DateTime dtPeriod;
                    int year = int.Parse(WinSettings.TTPeriodInfo.Nam);
                    dtPeriod = new DateTime(year, month, 1);

                    // Same year-end file-name substitution as in GetDanhMuc, minus the special
                    // handling for year "2019".
                    if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                    {
                        string strNam = WinSettings.TTPeriodInfo.Nam;
                        if (strNam.Equals("2008"))
                        {
                            diaChi = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                            .Replace("Catalogue_052008_01"
                                                                     , "CatalogueQTTN_2008_01");
                        }
                        else if (strNam.Equals("2010"))
                        {
                            diaChi = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                            .Replace("Catalogue_072010_01"
                                                                     , "CatalogueQTTN_2010_01");
                        }
                        else if (strNam.Equals("2014"))
                        {
                            diaChi = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                            .Replace("Catalogue_022014_01"
                                                                     , "CatalogueQTTN_2014_01");
                        }
                        else if (strNam.Equals("2016"))
                        {
                            diaChi = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0]
                                                            .Replace("Catalogue_072016_01"
                                                                     , "CatalogueQTTN_2016_01");
                        }
                        else
                        {
                            diaChi = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                        }
                    }
                    else
                    {
                        diaChi = GeneralFunctions.GetCatalogueFileName(dtPeriod)[0];
                    }


                    XmlDocument doc = new XmlDocument();
                    doc.Load(diaChi);


                    // Each Cell's Value is split on "###": part 1 is the id, part 2 the name, and
                    // a last part equal to "1" marks it for inclusion. For "a###01###Name###1" the
                    // pair 01→Name is added. A value with fewer than three parts or a repeated id
                    // throws, and the method returns null.
                    XmlNodeList list = doc.GetElementsByTagName("Cell");

                    foreach (XmlNode xmlNode in list)
                    {
                        string value = xmlNode.Attributes["Value"].Value;
                        string[] splitxmlNode = System.Text.RegularExpressions
                                .Regex.Split(value, "###");
                        string id = splitxmlNode[1];
                        string ten = splitxmlNode[2];
                        if (splitxmlNode[splitxmlNode.Length - 1] == "1")
                            danhMuc.Add(id, ten);
                    }
                }

                return danhMuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }


        /// <summary>
        /// Prefers the taxpayer's config file under DATAFILES\&lt;mst&gt;, falling back to the
        /// shipped catalogue. A root element without "danhmuc" in its name is read as a config: the
        /// shipped catalogue is loaded and filtered by the first config entry whose type equals the
        /// catalogue's type. Otherwise every item of the loaded catalogue is returned.
        /// </summary>
        public static Dictionary<string, string> DMPHLPNG(string nameFunction = "")
        {
            try
            {
                Dictionary<string, string> danhMuc = new Dictionary<string, string>();
                
                //// Danh muc config combobox
                string diaChi = "";
                //// Danh muc phan hoi hoa don
                diaChi = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\Catalogue_PHLPNG_012022_01_CF.xml";
                if (!File.Exists(diaChi))
                {
                    diaChi = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLPNG_012022_01.xml";
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(diaChi);
                Serializer ser = new Serializer();
                if (doc.DocumentElement.Name.IndexOf("danhmuc") < 0) //Config
                {
                    dmconfig config = ser.Deserialize<dmconfig>(doc.InnerXml);
                    //// Danh muc
                    string diaChiDm = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLPNG_012022_01.xml";
                    XmlDocument docDm = new XmlDocument();
                    docDm.Load(diaChiDm);
                    danhmuc dm = ser.Deserialize<danhmuc>(docDm.InnerXml);
                    if (dm != null && dm.items.Count > 0 && config != null && config.dmcfs.Count > 0)
                    {
                        List<CatalogItem> items = dm.items;
                        CatalogConfigEntry dmcfItem = null;
                        foreach (CatalogConfigEntry itemcf in config.dmcfs)
                        {
                            if (!HTKKFormater.isNullString(itemcf.type) && itemcf.type.Equals(dm.type))
                            {
                                dmcfItem = itemcf;
                                break;
                            }
                        }
                        // Returns null rather than an empty dictionary when no config entry
                        // matches or the matching one has no cells.
                        if (dmcfItem == null || dmcfItem.cells == null || dmcfItem.cells.Count == 0) return null;
                        for (int i = 0; i < items.Count; i++)
                        {
                            CatalogItem item = items[i];
                            // Without an active list, an item is kept when its check text converts
                            // to true. Convert.ToBoolean accepts "true"/"false" in any case and
                            // throws on other text, which makes the whole method return null.
                            if (HTKKFormater.isNullString(dmcfItem.active))
                            {
                                if (!HTKKFormater.isNullString(item.check) && Convert.ToBoolean(item.check))
                                {
                                    danhMuc.Add(item.id, item.ten);
                                }
                            }
                            else
                            {
                                // active is a tilde-delimited id list. For example, "~01~03~"
                                // keeps ids 01 and 03, and the surrounding tildes stop id "1" from
                                // matching inside "11".
                                if (dmcfItem.active.IndexOf("~" + item.id + "~")>-1)
                                {
                                    danhMuc.Add(item.id, item.ten);
                                }
                            }

                        }
                        
                    }
                }
                else
                {
                    // Plain catalogue: every item is added. A repeated id makes Add throw, and the
                    // method returns null.
                    danhmuc dm = ser.Deserialize<danhmuc>(doc.InnerXml);
                    if (dm != null && dm.items.Count > 0)
                    {
                        foreach (CatalogItem item in dm.items)
                        {
                            danhMuc.Add(item.id, item.ten);
                        }
                    }
                }    
                return danhMuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(
                    System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Always reads the shipped catalogue, ignoring any taxpayer config copy, and returns the
        /// first item whose id equals the argument, or null if none does. There is no handler, so
        /// load or deserialize errors reach the caller.
        /// </summary>
        public static CatalogItem GetItemDMPHLPNGById(string id)
        {
            Serializer ser = new Serializer();
            string diaChiDm = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLPNG_012022_01.xml";
            XmlDocument docDm = new XmlDocument();
            docDm.Load(diaChiDm);
            danhmuc dm = ser.Deserialize<danhmuc>(docDm.InnerXml);
            return dm.items.FirstOrDefault(delegate(CatalogItem item)
            {
                return item.id == id;
            });
        }

        
    }
}
