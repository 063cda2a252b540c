/*
 * Loads tax catalogues from XML files into code-to-text dictionaries for the declaration forms.
 * Most loaders read every "Item" or "Cell" element and either split an attribute on "###" or read
 * named attributes, then return the pairs. On any exception they log through HTKKFile.Log and
 * return null, and the simple loaders also return null when the file is missing. The fee loaders
 * first pick a catalogue edition by comparing the current period in WinSettings.TTPeriodInfo
 * against a list of MMyyyy start dates, then filter rows by a using flag, the period kind and the
 * form's MenuID. GetMaTieuMuc and GetMaTieuMucGep both refill the shared static
 * HTKKWinDictionaryDiaDanh.dicMaTieuMuc, so whichever runs last decides its contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using FarPoint.Win.Spread;
using System.Text.RegularExpressions;
using System.Reflection;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
using System.Windows.Forms;
using Ionic.Zip;

using System.Management;
using System.Security;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Load bảng mã đơn vị theo phụ lục
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMKhoangSanDonVi(ref Dictionary<string, string> lstDonVi, string nameFunction = "")
        {
            // Builds a map from item id to unit of measure. As a side effect it extends the
            // caller's lstDonVi with ids whose unit text is not yet among its values, so each unit
            // appears there at most once. When nameFunction is set, the items come from
            // GetDanhMucItem; otherwise the catalogue file is chosen from the current period. Any
            // exception, including a repeated key on Add, is logged and gives null, and lstDonVi
            // may already have been partly extended by then.
            try
            {

                // Result map from item id to unit text. It is separate from lstDonVi, which only
                // collects distinct units.
                Dictionary<string, string> lstDVCat = new Dictionary<string, string>();
                if (!HTKKFormater.isNullString(nameFunction))
                {
                    // Named-catalogue path: the period is not consulted, and the method returns
                    // right after this block.
                    List<HTKKDanhmuc.CatalogItem> lstItemSon = GetDanhMucItem(nameFunction, true);
                    if (lstItemSon != null && lstItemSon.Count > 0)
                    {
                        foreach (HTKKDanhmuc.CatalogItem itemSon in lstItemSon)
                        {
                            // The first unit seen for an id wins; later items with the same id are
                            // skipped here.
                            if (!lstDVCat.ContainsKey(itemSon.id))
                            {
                                lstDVCat.Add(itemSon.id, itemSon.dvt);
                            }
                            // The check is on values, not keys: for items (a, "kg") and (b, "kg")
                            // only a is added. lstDonVi must be non-null.
                            if (!lstDonVi.ContainsValue(itemSon.dvt)) lstDonVi.Add(itemSon.id, itemSon.dvt);

                        }
                    }
                    return lstDVCat;
                }
                string nameFile = HTKKConfig.INTERFACE_INI + "\\Catalogue_042010_01.xml";

                // Reduces the period to one month: monthly periods use Thang, quarterly periods
                // the quarter's first month, yearly periods December. Example: Quy "3" gives 3*3-2
                // = 7. Any other KieuKy leaves month at 0, the DateTime constructor below then
                // throws, and the method ends in the catch with null.
                int month = 0;
                if (WinSettings.TTPeriodInfo.KieuKy == "M")
                {
                    month = int.Parse(WinSettings.TTPeriodInfo.Thang);
                }
                else if (WinSettings.TTPeriodInfo.KieuKy == "Q")
                {
                    month = int.Parse(WinSettings.TTPeriodInfo.Quy) * 3 - 2;
                }
                else if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    month = 12;
                }
                // int.Parse throws on a non-numeric year, which also ends in the catch.
                int nam = int.Parse(WinSettings.TTPeriodInfo.Nam);
                // ngayKy is the first day of the chosen month; GetCatalogueFileName uses it to
                // pick the catalogue edition.
                DateTime ngayKy = new DateTime(nam, month, 1);

                // For yearly periods in the listed years, the edition name returned by
                // GetCatalogueFileName is swapped for that year's QTTN catalogue. If the returned
                // name lacks the searched text, Replace leaves it unchanged.
                if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    string strNam = WinSettings.TTPeriodInfo.Nam;
                      if (strNam.Equals("2008"))
                    {
                        nameFile = GeneralFunctions.GetCatalogueFileName(ngayKy)[0].Replace("Catalogue_052008_01", "CatalogueQTTN_2008_01");
                    }
                    else if (strNam.Equals("2010"))
                    {
                        nameFile = GeneralFunctions.GetCatalogueFileName(ngayKy)[0].Replace("Catalogue_072010_01", "CatalogueQTTN_2010_01");
                    }
                      else if (strNam.Equals("2014"))
                      {
                          nameFile = GeneralFunctions.GetCatalogueFileName(ngayKy)[0].Replace("Catalogue_022014_01", "CatalogueQTTN_2014_01");
                      }
                      else if (strNam.Equals("2016"))
                      {
                          nameFile = GeneralFunctions.GetCatalogueFileName(ngayKy)[0].Replace("Catalogue_072016_01", "CatalogueQTTN_2016_01");
                      }
                    else
                    {
                        nameFile = GeneralFunctions.GetCatalogueFileName(ngayKy)[0];
                    }
                }
                else
                {
                    nameFile = GeneralFunctions.GetCatalogueFileName(ngayKy)[0];
                }


                // Each Cell's Value holds fields separated by "###": field 1 is the id, field 3
                // the unit, and the last field a flag.
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(nameFile);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string[] fileds = Regex.Split(attri, "###");
                    // A Value with fewer than four fields makes this indexing throw, and the whole
                    // load returns null.
                    string key = fileds[1];
                    string value = fileds[3];
                    // Unlike the named-catalogue path, this Add is unchecked, so a repeated id
                    // throws and the method returns null.
                    lstDVCat.Add(key, value);
                    // Only rows whose last field is "1" feed lstDonVi, and again only when their
                    // unit text is new to it.
                    if (!lstDonVi.ContainsValue(value) && fileds[fileds.Length - 1] == "1")
                        lstDonVi.Add(key, value);

                }


                return lstDVCat;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing or malformed file, ends here: it is logged
                // under this method's name and null is returned, so callers must handle null.
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }


        /// <summary>
        /// Load bảng phí lệ phí
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMPhiLephi()
        {
            // Returns a map from fee code to name for the current declaration, taken from the fee
            // catalogue edition in force at the end of the period. A row is kept only when its
            // Value ends in "1" and it passes the filters for the period kind and MenuID. Only
            // yearly periods and the kinds "O", "N" and "D" add rows; any other KieuKy yields an
            // empty map. Errors, including a missing file, are logged and give null.
            try
            {
                //xac dinh catalogue can load
                string temp = "012026#022025#012025#102024#012024#072023#012021#012020#012018#012017#022015#012014#102013#012012#112011#012011#012009";

                /* Them moi bo danh muc PLP 2024*/
                
                string[] arrFile = temp.Split('#');

                DateTime ngayKhaiDauKy;
                DateTime tmpDate;

                // oldTemp tracks the newest edition start found so far. 1900-01-01 is earlier than
                // every listed date, so the first eligible entry always replaces it. If no entry
                // qualifies, dmToUse stays empty and the file name built below has no edition
                // part.
                DateTime oldTemp = new DateTime(1900, 1, 1);
                string dmToUse = "";

                // Year and month come from the period text through ConvertToInt, with 0 passed as
                // the fallback. If the month comes out as 0, the DateTime below cannot be built
                // and the method returns null.
                int year = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam, 0);
                int month = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang,0);
                // Yearly declarations use December, except MenuID "C7", which takes both month and
                // year from DenNgay parsed as dd/MM/yyyy; for example "30/06/2024" gives June
                // 2024. ParseExact throws on any other format.
                if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    if (WinSettings.MenuID != "C7")
                        month = 12;
                    else
                    {
                        DateTime dtTuNgay = System.DateTime.ParseExact(WinSettings.TTPeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture); ;
                        month = dtTuNgay.Month;
                        year = dtTuNgay.Year;
                    }
                }

                // These three steps give the last day of the period's month, for example March
                // 2024 → 2024-04-01 → 2024-03-31, so an edition that starts within that month
                // still counts.
                ngayKhaiDauKy = new DateTime(year, month, 1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddMonths(1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddDays(-1);

                // Each entry is MMyyyy, so "102024" gives month 10, year 2024, day 1. Entries that
                // start after the period end are skipped, and among the rest the latest start
                // wins, so the order of the list does not matter. Example: a period ending
                // 2024-03-31 selects "012024", because "102024" starts later.
                for (int i = 0; i < arrFile.Length; i++)
                {
                    tmpDate = new DateTime(ConvertHelpers.ConvertToInt(arrFile[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrFile[i].Substring(0, 2), 0), 1);

                    if (DateTime.Compare(ngayKhaiDauKy, tmpDate) < 0)
                    {
                        continue;
                    }
                    else
                    {
                        if (DateTime.Compare(tmpDate, oldTemp) >= 0)
                        {
                            oldTemp = tmpDate;
                            dmToUse = arrFile[i];
                        }
                    }
                }
                //ghi ra danh sach
                Dictionary<string, string> lstLePhi = new Dictionary<string, string>();
                // A copy in the taxpayer's folder (DATAFILES\mst) takes precedence; otherwise the
                // copy in INTERFACE_INI is loaded.
                string folderKB = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + "Catalogue_PHLP_" + dmToUse + "_01.xml";
                if (HTKKFormater.CheckFileExists(folderKB) == false)
                {
                    folderKB = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLP_" + dmToUse + "_01.xml";
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Cell");
                String mssgAll = string.Empty;



                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    // The last character of Value is the using flag; rows not flagged "1" are
                    // ignored for every period kind. An empty Value makes Substring throw.
                    string using_flag = attri.Substring(attri.Length - 1, 1);
                    if (using_flag == "1")
                    {                        
                        if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                        {
                            // After splitting on "###", field 0 is a group code, field 1 the fee
                            // id used as the key and field 2 the name. A row whose second-to-last
                            // field is "0000" is left out.
                            string[] fileds = Regex.Split(attri, "###");
                            string key = fileds[1];
                            string value = fileds[2];
                            // From 2021 on, group "2" rows with the listed ids are dropped from
                            // yearly declarations; earlier years keep them.
                            if (year >= 2021)
                            {
                                //178837 && 178838 && 45863 và bắt đầu từ kỳ 2021 không hiển thị ở tờ khai này
                                if (fileds[0] == "2" && (ConvertHelpers.ConvertToInt(fileds[1], 0) == 27502751 || ConvertHelpers.ConvertToInt(fileds[1], 0) == 84002618
                                    || ConvertHelpers.ConvertToInt(fileds[1], 0) == 84002622 || fileds[1].Equals("49004949")))
                                { 
                                    continue;
                                }
                                else
                                {
                                    // The first occurrence of an id wins; later duplicates and
                                    // "0000" rows are skipped without error.
                                    if (!fileds[fileds.Length - 2].Equals("0000") && !lstLePhi.ContainsKey(key))
                                        lstLePhi.Add(key, value);
                                    else
                                    {
                                        mssgAll += key + "-";
                                    }
                                }
                            }
                            else
                            {
                                if (!fileds[fileds.Length - 2].Equals("0000") && !lstLePhi.ContainsKey(key))
                                    lstLePhi.Add(key, value);
                                else
                                {
                                    mssgAll += key + "-";
                                }
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.KieuKy == "O" || WinSettings.TTPeriodInfo.KieuKy == "N" || WinSettings.TTPeriodInfo.KieuKy == "D" )
                        {
                            string[] fileds = Regex.Split(attri, "###");
                            string key = fileds[1];
                            string value = fileds[2];



                            string sPhiLePhi = "";
                            // The tokens are wrapped in "~" so the match is on whole group codes:
                            // group "5" searches for "~5~", which is not in "~51~52~...~", while
                            // group "51" matches.
                            if (WinSettings.MenuID == "I7")
                            {
                                //Tờ khai thuế tài nguyên
                                sPhiLePhi = "~51~52~53~54~56~57~60~";
                                if (sPhiLePhi.IndexOf("~" + fileds[0].Trim() + "~") > -1)
                                {
                                    if (!fileds[fileds.Length - 2].Equals("0000") && !lstLePhi.ContainsKey(key))
                                        lstLePhi.Add(key, value);
                                    else
                                    {
                                        mssgAll += key + "-";

                                    }
                                }
                            }
                            else if (WinSettings.MenuID == "I4")
                            {
                                //Tờ khai thuế GTGT (Dành ho tính thuế GTGT theo phương pháp khấu trừ (trừ hoạt động kinh doanh bảo hiểm phi nhân thọ))
                                sPhiLePhi = "~1~2~3~4~5~6~7~8~9~10~11~12~57~61~"; 
                                // For MenuID "I4", only groups 1 to 12, 57 and 61 are kept.
                                if (sPhiLePhi.IndexOf("~" + fileds[0].Trim() + "~") > -1)
                                {
                                    if (!fileds[fileds.Length - 2].Equals("0000") && !lstLePhi.ContainsKey(key))
                                        lstLePhi.Add(key, value);
                                    else
                                    {
                                        mssgAll += key + "-";

                                    }
                                }
                            }
                            else
                            {
                                // Other forms with these period kinds take every flagged row that
                                // passes the "0000" and duplicate checks.
                                if (!fileds[fileds.Length - 2].Equals("0000") && !lstLePhi.ContainsKey(key))
                                    lstLePhi.Add(key, value);
                                else
                                {
                                    mssgAll += key + "-";

                                }
                            }
                        }
                    }


                }
                // The map can be empty when no row passes the filters.
                return lstLePhi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }
        /// <summary>
        /// Thêm 02/2024 Load bảng phí lệ phí
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMPhiLephiTt63()
        {
            // Uses the same edition selection and file lookup as DMPhiLephi, but over the TT63
            // editions and files named Catalogue_PHLP_TT63_. The row filtering differs: there is
            // no "0000" check, yearly periods keep only group "1", and a repeated id is stored
            // again under the id plus a trailing hyphen instead of being dropped. Monthly and
            // quarterly kinds again add nothing.
            try
            {
                //xac dinh catalogue can load
                string temp = "072026#042026#072025#012025#072024#012024#122023#012009";

                /* Them moi bo danh muc PLP thong tu 63 2024*/

                string[] arrFile = temp.Split('#');

                DateTime ngayKhaiDauKy;
                DateTime tmpDate;

                DateTime oldTemp = new DateTime(1900, 1, 1);
                string dmToUse = "";

                int year = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam, 0);
                int month = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0);
                if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    if (WinSettings.MenuID != "C7")
                        month = 12;
                    else
                    {
                        DateTime dtTuNgay = System.DateTime.ParseExact(WinSettings.TTPeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture); ;
                        month = dtTuNgay.Month;
                        year = dtTuNgay.Year;
                    }
                }

                // Builds the same last-day-of-month reference date as DMPhiLephi. For example, a
                // yearly 2025 period outside C7 gives 2025-12-31, which selects "072025" from this
                // list.
                ngayKhaiDauKy = new DateTime(year, month, 1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddMonths(1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddDays(-1);

                for (int i = 0; i < arrFile.Length; i++)
                {
                    tmpDate = new DateTime(ConvertHelpers.ConvertToInt(arrFile[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrFile[i].Substring(0, 2), 0), 1);

                    if (DateTime.Compare(ngayKhaiDauKy, tmpDate) < 0)
                    {
                        continue;
                    }
                    else
                    {
                        if (DateTime.Compare(tmpDate, oldTemp) >= 0)
                        {
                            oldTemp = tmpDate;
                            dmToUse = arrFile[i];
                        }
                    }
                }
                //ghi ra danh sach
                Dictionary<string, string> lstLePhi = new Dictionary<string, string>();
                // Looks in the taxpayer folder first, then in INTERFACE_INI, as DMPhiLephi does.
                string folderKB = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + "Catalogue_PHLP_TT63_" + dmToUse + "_01.xml";
                if (HTKKFormater.CheckFileExists(folderKB) == false)
                {
                    folderKB = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLP_TT63_" + dmToUse + "_01.xml";
                }

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Cell");
                String mssgAll = string.Empty;



                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string using_flag = attri.Substring(attri.Length - 1, 1);
                    if (using_flag == "1")
                    {
                        if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                        {
                            string[] fileds = Regex.Split(attri, "###");
                            string key = fileds[1];
                            string value = fileds[2];
                            // Yearly declarations take only group "1" rows.
                            string sPhiLePhi = "~1~";
                            if (sPhiLePhi.IndexOf("~" + fileds[0].Trim() + "~") > -1)
                            {

                                // kiểm tra trùng giá trị trước khi add

                                if (!lstLePhi.ContainsKey(key))
                                    lstLePhi.Add(key, value);
                                else
                                {

                                    // Example: id "X" seen twice gives the keys "X" and "X-", each
                                    // with its own name, so callers see both rows.
                                    mssgAll += key + "-";
                                    // loại trùng mã số tk
                                    lstLePhi.Add(key + "-", value);
                                }
                            }
                        }
                        else if (WinSettings.TTPeriodInfo.KieuKy == "O" || WinSettings.TTPeriodInfo.KieuKy == "N" || WinSettings.TTPeriodInfo.KieuKy == "D")
                        {
                            string[] fileds = Regex.Split(attri, "###");
                            string key = fileds[1];
                            string value = fileds[2];

                            string sPhiLePhi = "";
                            // For MenuID "I7" only group "2" is kept, for "I4" only group "1", and
                            // other forms keep all flagged rows.
                            if (WinSettings.MenuID == "I7")
                            {
                                //Tờ khai thuế tài nguyên
                                sPhiLePhi = "~2~";
                                if (sPhiLePhi.IndexOf("~" + fileds[0].Trim() + "~") > -1)
                                {
                                    if (!lstLePhi.ContainsKey(key))
                                        lstLePhi.Add(key, value);
                                    else
                                    {

                                        mssgAll += key + "-";
                                        // loại trùng mã số tk
                                        lstLePhi.Add(key + "-", value);
                                    }
                                }
                            }
                            else if (WinSettings.MenuID == "I4")
                            {


                                sPhiLePhi = "~1~"; 

                                if (sPhiLePhi.IndexOf("~" + fileds[0].Trim() + "~") > -1)
                                {
                                    if (!lstLePhi.ContainsKey(key))
                                        lstLePhi.Add(key, value);
                                    else
                                    {

                                        mssgAll += key + "-";
                                        // loại trùng mã số tk
                                        lstLePhi.Add(key + "-", value);
                                    }
                                }
                            }
                            else
                            {
                                //Cac loai to khai khac tra ve luon
                                if (!lstLePhi.ContainsKey(key))
                                    lstLePhi.Add(key, value);
                                else
                                {

                                    mssgAll += key + "-";
                                    // loại trùng mã số tk
                                    lstLePhi.Add(key + "-", value);

                                }
                            }
                        }
                    }


                }
                // The map may contain keys ending in "-" for repeated ids, and it is empty when no
                // row passes.
                return lstLePhi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load bảng phí lệ phí - Tiểu mục
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMPhiLephi_TieuMuc()
        {
            // Returns a map from fee id to sub-item code. It uses the same edition selection as
            // DMPhiLephi but without the C7 date rule, so yearly periods always use December. Only
            // the INTERFACE_INI copy is read, rows are not filtered by using flag or period kind,
            // and the value is field 4.
            try
            {
                //xac dinh catalogue can load
                string temp = "012026#022025#012025#102024#012024#072023#012021#012020#012018#012017#022015#012014#102013#012012#112011#012011#012009";

                /* Them moi bo danh muc PLP 2024*/

                string[] arrFile = temp.Split('#');

                DateTime ngayKhaiDauKy;
                DateTime tmpDate;

                DateTime oldTemp = new DateTime(1900, 1, 1);
                string dmToUse = "";

                int year = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam, 0);
                int month = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0);
                if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    month = 12;
                }

                // Example: a yearly 2024 period gives 2024-12-31, which selects "102024".
                ngayKhaiDauKy = new DateTime(year, month, 1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddMonths(1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddDays(-1);

                for (int i = 0; i < arrFile.Length; i++)
                {
                    tmpDate = new DateTime(ConvertHelpers.ConvertToInt(arrFile[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrFile[i].Substring(0, 2), 0), 1);

                    if (DateTime.Compare(ngayKhaiDauKy, tmpDate) < 0)
                    {
                        continue;
                    }
                    else
                    {
                        if (DateTime.Compare(tmpDate, oldTemp) >= 0)
                        {
                            oldTemp = tmpDate;
                            dmToUse = arrFile[i];
                        }
                    }
                }
                //ghi ra danh sach
                Dictionary<string, string> lstLePhi = new Dictionary<string, string>();
                // There is no taxpayer-folder lookup here, unlike DMPhiLephi.
                string folderKB = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLP_" + dmToUse + "_01.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Cell");

                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string[] fileds = Regex.Split(attri, "###");
                    string key = fileds[1];
                    string value = fileds[4];
                    // Here the "0000" check is on the last field, not the second-to-last as in
                    // DMPhiLephi. Add is unchecked, so a repeated id throws and the load returns
                    // null.
                    if (!fileds[fileds.Length - 1].Equals("0000"))
                        lstLePhi.Add(key, value);


                }
                return lstLePhi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }



        /// <summary>
        /// Thêm 02/2024 Load bảng phí lệ phí - Tiểu mục
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMPhiLephiTt63_TieuMuc()
        {
            // Works like DMPhiLephi_TieuMuc over the TT63 editions, except that a repeated id is
            // kept under the id plus "-", as in DMPhiLephiTt63.
            try
            {
                //xac dinh catalogue can load
                string temp = "072026#042026#072025#012025#072024#012024#122023#012009";

                /* Them moi bo danh muc PLP thong tu 63 2024*/

                string[] arrFile = temp.Split('#');

                DateTime ngayKhaiDauKy;
                DateTime tmpDate;

                DateTime oldTemp = new DateTime(1900, 1, 1);
                string dmToUse = "";

                int year = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Nam, 0);
                int month = ConvertHelpers.ConvertToInt(WinSettings.TTPeriodInfo.Thang, 0);
                if (WinSettings.TTPeriodInfo.KieuKy == "Y")
                {
                    month = 12;
                }

                ngayKhaiDauKy = new DateTime(year, month, 1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddMonths(1);
                ngayKhaiDauKy = ngayKhaiDauKy.AddDays(-1);

                for (int i = 0; i < arrFile.Length; i++)
                {
                    tmpDate = new DateTime(ConvertHelpers.ConvertToInt(arrFile[i].Substring(2), 0), ConvertHelpers.ConvertToInt(arrFile[i].Substring(0, 2), 0), 1);

                    if (DateTime.Compare(ngayKhaiDauKy, tmpDate) < 0)
                    {
                        continue;
                    }
                    else
                    {
                        if (DateTime.Compare(tmpDate, oldTemp) >= 0)
                        {
                            oldTemp = tmpDate;
                            dmToUse = arrFile[i];
                        }
                    }
                }
                //ghi ra danh sach
                Dictionary<string, string> lstLePhi = new Dictionary<string, string>();
                string folderKB = HTKKConfig.INTERFACE_INI + "\\Catalogue_PHLP_TT63_" + dmToUse + "_01.xml";
                
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Cell");
                String mssgAll = string.Empty;

                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string[] fileds = Regex.Split(attri, "###");
                    string key = fileds[1];
                    string value = fileds[4];
                    // Without braces, this if governs the whole if/else below it, so rows whose
                    // last field is "0000" are skipped entirely, duplicates included.
                    if (!fileds[fileds.Length - 1].Equals("0000"))

                        // kiểm tra trùng giá trị trước khi add

                        if (!lstLePhi.ContainsKey(key))
                            lstLePhi.Add(key, value);
                        else
                        {

                            mssgAll += key + "-";
                            // loại trùng mã số tk
                            lstLePhi.Add(key + "-", value);
                        }


                }
                return lstLePhi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load bảng mã kiến nghị kiểm toán
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMYKienKiemToan()
        {
            // Reads audit-opinion codes from Item elements whose Value splits on "###" into a code
            // and a text; entries with fewer than two fields are skipped. A missing file gives
            // null, and a repeated code makes Add throw, which also ends in null.
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_Y_KIEN_KIEM_TOAN.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string[] fileds = Regex.Split(attri, "###");
                    if (fileds.Length > 1)
                    {
                        string key = fileds[0];
                        string value = fileds[1];
                        lstYKien.Add(key, value);
                    }
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }


        /// <summary>
        /// Load danh mục mã tiểu mục
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetMaTieuMuc()
        {
          
            // Reads sub-item codes from the MaTM and TenTM attributes of each Item and also
            // rebuilds the shared HTKKWinDictionaryDiaDanh.dicMaTieuMuc with the same pairs.
            try
            {
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_MaTM.xml";
                Dictionary<string, string> lstTieuMuc = new Dictionary<string, string>();
                
                // The shared map is reset before the file check, so a missing file leaves it empty
                // while the method returns null. An exception partway through the loop leaves it
                // partly filled.
                HTKKWinDictionaryDiaDanh.dicMaTieuMuc = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    
                    // An Item that lacks either attribute throws on the null attribute, and the
                    // load returns null.
                    string key = xn.Attributes["MaTM"].Value;
                    string value = xn.Attributes["TenTM"].Value;
                    lstTieuMuc.Add(key, value);
                    HTKKWinDictionaryDiaDanh.dicMaTieuMuc.Add(key, value);
                    
                }

                
                return lstTieuMuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Works like GetMaTieuMuc but reads DM_TIEU_MUC.xml. The returned map's values carry the
        /// code in front, so MaTM "A" and TenTM "B" give "A - B", while the shared dicMaTieuMuc
        /// keeps the plain name "B".
        /// </summary>
        public static Dictionary<string, string> GetMaTieuMucGep()
        {
            try
            {
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_TIEU_MUC.xml";
                Dictionary<string, string> lstTieuMuc = new Dictionary<string, string>();
                HTKKWinDictionaryDiaDanh.dicMaTieuMuc = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {

                    string key = xn.Attributes["MaTM"].Value;
                    string value = xn.Attributes["TenTM"].Value;
                    lstTieuMuc.Add(key, key + " - " + value);
                    HTKKWinDictionaryDiaDanh.dicMaTieuMuc.Add(key, value);

                }
                return lstTieuMuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }



        /// <summary>
        /// Load Ngành nghề có Doanh thu thu nhập cao
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMNganhCoThuNhapCap()
        {
            // Reads code/name pairs from the Ma and Ten attributes of each Item. A missing file
            // gives null, and a repeated code makes Add throw, which is logged and also gives
            // null.
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_NganhCoDoanhThuCao.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string key = xn.Attributes["Ma"].Value;
                    string value = xn.Attributes["Ten"].Value;
                    lstYKien.Add(key, value);
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load catalogue Mã chương
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMChuong()
        {
            // Uses the same Ma/Ten attribute pattern and failure rules as GetDMNganhCoThuNhapCap,
            // over DM_Chuong.xml.
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_Chuong.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string key = xn.Attributes["Ma"].Value;
                    string value = xn.Attributes["Ten"].Value;
                    lstYKien.Add(key, value);
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load catalogue ngân hàng
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMNganHang()
        {
            // Uses the same Ma/Ten pattern over DM_NganHang.xml.
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_NganHang.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string key = xn.Attributes["Ma"].Value;
                    string value = xn.Attributes["Ten"].Value;
                    lstYKien.Add(key, value);
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load catalogue ngân hàng KBNN
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMNganHangKBNN()
        {
            // Reads the MaNH and TenNH attributes instead of Ma and Ten; otherwise it works like
            // the loaders above.
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\DM_Tinh_NganHang.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string key = xn.Attributes["MaNH"].Value;
                    string value = xn.Attributes["TenNH"].Value;
                    lstYKien.Add(key, value);
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Splits each Value attribute on "###" into a code and a text, as GetDMYKienKiemToan does,
        /// and skips entries with fewer than two fields. A repeated code throws, and the result is
        /// then null.
        /// </summary>
        public static Dictionary<string, string> GetDMLoaiDiaDiem()
        {
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\Catalogue_Loai_Dia_Diem.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string[] fileds = Regex.Split(attri, "###");
                    if (fileds.Length > 1)
                    {
                        string key = fileds[0];
                        string value = fileds[1];
                        lstYKien.Add(key, value);
                    }
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load bảng miễn phí môn bài
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMMienPhiMonBai()
        {
            // Parses the same way as GetDMLoaiDiaDiem, but a repeated code keeps its first text
            // instead of failing the load.
            try
            {
                //xac dinh catalogue can load
                string folderKB = HTKKConfig.INTERFACE_INI + "\\Catalogue_DM_MienPhiMonBai.xml";
                Dictionary<string, string> lstYKien = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();

                if (HTKKFormater.CheckFileExists(folderKB) == false)
                    return null;

                xmlDoc.Load(folderKB);
                XmlNodeList xmlNodes = xmlDoc.GetElementsByTagName("Item");

                foreach (XmlNode xn in xmlNodes)
                {
                    string attri = xn.Attributes["Value"].Value;
                    string[] fileds = Regex.Split(attri, "###");
                    if (fileds.Length > 1)
                    {
                        string key = fileds[0];
                        string value = fileds[1];
                        if (!lstYKien.ContainsKey(key))
                            lstYKien.Add(key, value);
                    }
                }
                return lstYKien;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Load bảng mã chỉ tiêu tờ khai bổ sung
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMMaChiTieuKHBS()
        {
            // Lists indicator codes and captions from MapMCT.xml for ToKhaiInfo.MenuID, keeping
            // only nodes mapped to the last sheet. Fixed indicators (Dynamic 0) are keyed by their
            // MCT, and dynamic ones (Dynamic 1) by GeneralFunctions.FormatKey of TablePath and
            // MCT. A form with no mapping yields an empty map, not null.
            try
            {
                //xac dinh catalogue can load
                int sheetNextContain = WinSettings.ToKhaiInfo.SheetInfos.Count - 1;
                // With three sheets, the last index is 2 and the second-to-last is 1.
                int sheetContain = WinSettings.ToKhaiInfo.SheetInfos.Count - 2;
                //Tìm mã tờ khai trên sheet 01-NEXT
                Dictionary<string, string> lstMaChiTieu = new Dictionary<string, string>();
                XmlNode nMCT = WinFnProcess.GetMCT01("MapMCT.xml", WinSettings.ToKhaiInfo.MenuID);
                if (nMCT == null) return lstMaChiTieu;
                foreach (XmlNode n in nMCT.ChildNodes)
                {
                    // A missing Dynamic attribute gives -1, so the node matches neither branch
                    // below. A non-numeric value makes Convert.ToInt32 throw, and the method
                    // returns null.
                    int dynamic = n.Attributes["Dynamic"] == null ? -1 : Convert.ToInt32(n.Attributes["Dynamic"].Value);
                    // ToSheetIndex "01-1" maps to the last sheet and any other value to the
                    // second-to-last; a missing attribute gives -1. Only nodes mapped to the last
                    // sheet are read below.
                    int idSheet = n.Attributes["ToSheetIndex"] != null ? n.Attributes["ToSheetIndex"].Value.Trim() == "01-1" ? sheetNextContain : sheetContain : -1;
                    if (sheetNextContain == idSheet)
                    {
                        if (dynamic == 0)
                        {
                            string Caption = n.Attributes["Caption"] == null ? "" : n.Attributes["Caption"].Value.ToString().Trim();
                            string sMCT = n.Attributes["MCT"] == null ? "" : n.Attributes["MCT"].Value.ToString().Trim();

                            // The first caption for a code wins; nodes without a code or a caption
                            // are skipped.
                            if (!lstMaChiTieu.ContainsKey(sMCT) && (!string.IsNullOrEmpty(sMCT)) && (!string.IsNullOrEmpty(Caption)))
                                lstMaChiTieu.Add(sMCT, Caption);
                        }
                        //Mã Động
                        if (dynamic == 1)
                        {

                            string Caption = n.Attributes["Caption"] == null ? "" : n.Attributes["Caption"].Value.ToString().Trim();
                            string tablePath = n.Attributes["TablePath"] == null ? "" : n.Attributes["TablePath"].Value.ToString().Trim();
                            string sMCT = n.Attributes["MCT"] == null ? "" : n.Attributes["MCT"].Value.ToString().Trim();
                            
                            // FormatKey combines the table path and the code into the key.
                            // Duplicate keys, empty keys and empty captions are skipped, as for
                            // fixed indicators.
                            string key = GeneralFunctions.FormatKey(tablePath,sMCT);
                            if (!lstMaChiTieu.ContainsKey(key) && (!string.IsNullOrEmpty(key)) && (!string.IsNullOrEmpty(Caption)))
                                lstMaChiTieu.Add(key, Caption);
                            
                        }
                    }
                }
                // The map may be empty when no node on the last sheet has both a key and a
                // caption.
                return lstMaChiTieu;
            }
            catch (Exception ex)
            {
                HTKKFile.Log((MethodBase.GetCurrentMethod().Name), ex);
                return null;
            }
        }
    }
}
