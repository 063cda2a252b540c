/*
 * Prepares tax form XML and reads values back out of it. SetThongTinDichVu fills empty
 * service-information elements in an XML string with values from HTKKConfig. The two
 * GetThongTinToKhaiFromXml overloads use a cell-index configuration document to locate values in a
 * form data document. The three-argument overload gathers the static fields as key/value pairs for
 * one sheet. The two-argument overload builds a row-by-column grid for the repeating dynamic
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    public class PrcessExportXML
    {
        /// <summary>
        /// set giá trị vào to khai
        /// </summary>
        /// <param name="xmlContent"></param>
        public static void SetThongTinDichVu(ref string xmlContent)
        {
            try
            {
                TTinDVuInfo info = new TTinDVuInfo();
                info.MaDVu = HTKKConfig.MA_DICH_VU;
                info.TenDVu = HTKKConfig.TEN_DICH_VU;
                info.PbanDVu = HTKKConfig.VERSION;
                info.TtinNhaCCapDVu = HTKKConfig.THONG_TIN_NHA_CUNG_CAP;

                // Each public property of TTinDVuInfo becomes one replacement. Because xmlContent
                // is passed by ref and updated after each property, any replacements made before
                // an exception stay in the caller's string.
                PropertyInfo[] infos = typeof(TTinDVuInfo).GetProperties();
                foreach (PropertyInfo item in infos)
                {
                    // Lowercases only the first letter to get the element name: MaDVu becomes
                    // maDVu.
                    string key = item.Name.Substring(0, 1).ToLower() + item.Name.Substring(1, item.Name.Length - 1);
                    string value = HTKKProperty.GetPropertyValue(info, item.Name).ToString();
                    // Only an empty pair such as <maDVu></maDVu> is filled. A self-closing or
                    // already filled element is left unchanged.
                    xmlContent = Regex.Replace(xmlContent, @"<" + key + "></" + key + ">", @"<" + key + ">" + value + @"</" + key + ">");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm lấy giá trị thông tin động trên tờ khai từ file
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="xmlConfigCellIndex"></param>
        public static Dictionary<string, List<DictInfo>> GetThongTinToKhaiFromXml(XmlDocument xmlData, XmlDocument xmlConfigCellIndex, HTKKSheetInfo sheetInfo)
        {
            try
            {
                // The result has a single entry, keyed by the sheet index as text, that holds
                // every static field found.
                Dictionary<string, List<DictInfo>> output = new Dictionary<string, List<DictInfo>>();
                XmlNodeList listConfigCellIndexElement = xmlConfigCellIndex.GetElementsByTagName("Static");
                List<DictInfo> infos = new List<DictInfo>();
                foreach (XmlNode item in listConfigCellIndexElement)
                {
                    string groupName = item.Attributes["GroupName"].Value;
                    // Elements in the TKhaiThue group are skipped; every other Static group is
                    // read.
                    if (groupName != "TKhaiThue")
                    {
                        XmlNodeList cellIdStatics = item.ChildNodes;
                        foreach (XmlNode itemChild in cellIdStatics)
                        {
                            string value = string.Empty;
                            // A config child with empty text has no target key and is skipped.
                            if (!string.IsNullOrEmpty(itemChild.InnerText))
                            {
                                XmlNodeList xmlNodeTemp = xmlData.GetElementsByTagName(itemChild.Name);
                                foreach (XmlNode xmlNodeTempChild in xmlNodeTemp)
                                {
                                    // If the data holds several elements with this tag, the last
                                    // one's LastChild text wins; with none, value stays empty.
                                    if (xmlNodeTempChild.LastChild != null)
                                    {
                                        value = xmlNodeTempChild.LastChild.InnerText;
                                    }
                                }
                                // The key is the config child's text, not its tag name, and the
                                // entry is added even when no data element matched.
                                DictInfo info = new DictInfo
                                {
                                    Key = itemChild.InnerText,
                                    Value = value
                                };
                                infos.Add(info);
                            }
                        }
                    }
                }
                output.Add(sheetInfo.SheetIndex.ToString(), infos);

                return output;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On any exception, such as a Static element with no GroupName attribute, the
                // error is logged and null is returned.
                return null;
            }
        }
        public static object[,] GetThongTinToKhaiFromXml(XmlDocument xmlData, XmlDocument xmlConfigCellIndex)
        {
            try
            {
                List<DictInfo> header = new List<DictInfo>();
                XmlNodeList ndosList = xmlData.GetElementsByTagName("CoDieuChinhSoLieu");
                // When the data has no CoDieuChinhSoLieu element, an extra "check" column is put
                // first, so each column after it moves one place to the right.
                if (ndosList.Count == 0)
                {
                    DictInfo headerInfo = new DictInfo
                    {
                        Key = "check",
                        Value = string.Empty
                    };
                    header.Add(headerInfo);
                }
                // The tag name of the first child of the first Dynamic element names the config
                // elements whose children define the columns.
                string dynamic = xmlConfigCellIndex.GetElementsByTagName("Dynamic")[0].FirstChild.Name;
                XmlNodeList listConfigCellIndexElement = xmlConfigCellIndex.GetElementsByTagName(dynamic);
                foreach (XmlNode item in listConfigCellIndexElement)
                {
                    XmlNodeList cellIdStatics = item.ChildNodes;
                    foreach (XmlNode itemChild in cellIdStatics)
                    {
                        DictInfo info = new DictInfo
                        {
                            Key = itemChild.Name,
                            Value = itemChild.InnerText
                        };
                        header.Add(info);
                    }
                }
                object[,] outPutArray = null;
                // The Dynamic element's GroupName names the data container; the tag of its first
                // child is taken as the row tag, and every element with that tag becomes a row.
                string subdynamic = xmlConfigCellIndex.GetElementsByTagName("Dynamic")[0].Attributes["GroupName"].Value;
                // An empty container leaves outPutArray null, so the caller gets null for an empty
                // section as well as on error.
                if (xmlData.GetElementsByTagName(subdynamic)[0].FirstChild != null)
                {
                    string subSubDynamic = xmlData.GetElementsByTagName(subdynamic)[0].FirstChild.Name;
                    XmlNodeList data = xmlData.GetElementsByTagName(subSubDynamic);
                    // One row per data element and one column per header entry: 3 rows and 5
                    // header keys give a 3×5 array.
                    outPutArray = new Object[data.Count, header.Count];

                    for (int index = 0; index < data.Count; index++)
                    {
                        XmlNode rowData = data[index];
                        // Each row is loaded into its own document so that the tag lookups below
                        // find only elements inside that row.
                        XmlDocument xmlContent = new XmlDocument();
                        xmlContent.LoadXml(rowData.OuterXml);
                        for (int j = 0; j < header.Count; j++)
                        {
                            DictInfo headerItem = header[j];
                            XmlNodeList xmlNodeTemp = xmlContent.GetElementsByTagName(headerItem.Key);
                            foreach (XmlNode itemChild in xmlNodeTemp)
                            {
                                if (itemChild.LastChild != null)
                                {
                                    string value = itemChild.LastChild.InnerText;
                                    // Where several elements match, the last one wins; cells with
                                    // no matching element stay null.
                                    outPutArray[index, j] = value;
                                }
                            }
                        }
                    }
                }
                return outPutArray;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
    }
}
