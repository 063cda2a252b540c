/*
 * Reads a per-taxpayer header XML file from the maSoThue folder under HTKKConfig.DATAFILES and
 * turns its Cell elements into a dictionary or into values on an HTKKHeaderInfo. SetHeaderInfo and
 * SetPropertyHeader share one path: they collect each Cell's PropertyInfo and Value attributes,
 * then use reflection to copy each value onto the public HTKKHeaderInfo property with the same
 * name. The reading methods catch any exception, log it through HTKKFile.Log and signal failure
 * with null, either as the return value or through the ref argument.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.IO;
using System.Reflection;

namespace TAX.HTKK.Utilities.Implement
{
    public class HTKKHeaderImpl : HTKKBase<HTKKHeaderInfo>
    {
        /// <summary>
        /// Viết vào file XML
        /// </summary>
        /// <param name="info"></param>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public bool WriteXml(HTKKHeaderInfo info, string pathFile)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Creates an empty HTKKHeaderInfo and has the base class's XmlToObject fill it from
        /// xmlContent; if that fill throws, the error is logged and null is returned instead of a
        /// partly filled object.
        /// </summary>
        public HTKKHeaderInfo LoadInfo(string xmlContent)
        {
            try
            {
                HTKKHeaderInfo info = new HTKKHeaderInfo();
                XmlToObject(xmlContent, ref info);
                return info;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Maps each Cell's attribute named by CellID to its Value attribute. For example, with
        /// CellID set to "CellID", a Cell whose CellID is C5 and Value is 7 yields the entry C5
        /// -&gt; 7. A missing file gives an empty dictionary, while a Cell lacking either attribute
        /// or a repeated key makes the call log the error and return null.
        /// </summary>
        public Dictionary<string, string> GetDictHeaderInfo(string maSoThue, string CellID)
        {
            try
            {
                Dictionary<string, string> dictHeaderInfo = new Dictionary<string, string>();
                string headerPath = HTKKConfig.DATAFILES + "\\" + maSoThue + "\\Header.xml"; ;
                if (File.Exists(headerPath))
                {
                    string xmlContent = HTKKFile.LoadFile(headerPath);
                    XmlDocument xDocument = new XmlDocument();
                    xDocument.LoadXml(xmlContent);
                    XmlNodeList nodeList = xDocument.GetElementsByTagName("Cell");
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        string cellID = nodeList[i].Attributes[CellID].Value;
                        string cellValue = nodeList[i].Attributes["Value"].Value;
                        dictHeaderInfo.Add(cellID, cellValue);
                    }
                }
                return dictHeaderInfo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Fills the given info from the Header.xml in the folder named by info.mst; when that file
        /// does not exist, info is left untouched.
        /// </summary>
        public void SetHeaderInfo(ref HTKKHeaderInfo info)
        {
            try
            {
                string headerPath = HTKKConfig.DATAFILES + "\\" + info.mst + "\\Header.xml";
                if (File.Exists(headerPath))
                {
                    XmlDocument xDocument = new XmlDocument();
                    xDocument.LoadXml(HTKKFile.LoadFile(headerPath));
                    XmlNodeList nodeList = xDocument.GetElementsByTagName("Cell");
                    Dictionary<string, string> dictHeaderInfo = new Dictionary<string, string>();
                    String propertyName;
                    String propertyValue;
                    foreach (XmlNode node in nodeList)
                    {
                        // Cells with an empty PropertyInfo are skipped, so only cells bound to a
                        // property are copied; two cells naming the same property make Add throw.
                        if (!String.IsNullOrEmpty(node.Attributes["PropertyInfo"].Value))
                        {
                            propertyName = node.Attributes["PropertyInfo"].Value;
                            propertyValue = node.Attributes["Value"].Value;
                            dictHeaderInfo.Add(propertyName, propertyValue);
                        }
                    }

                    Type type = typeof(HTKKHeaderInfo);
                    PropertyInfo[] properties = type.GetProperties();

                    // Only properties whose names match a key exactly are set, since the
                    // dictionary compares case-sensitively. The value is assigned as a string, so
                    // a matching property of another type throws and info ends up null.
                    foreach (PropertyInfo property in properties)
                    {
                        if(dictHeaderInfo.ContainsKey(property.Name))
                            property.SetValue(info, dictHeaderInfo[property.Name], null);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Setting the ref argument to null also replaces the caller's variable, so callers
                // must check it after the call.
                info = null;
            }
        }

        /// <summary>
        /// Lay gia tri cac thuoc tinh cua HTKKHeaderInfo
        /// </summary>
        /// <param name="info"></param>
        /// <param name="maSoThue"></param>
        public void SetPropertyHeader(ref HTKKHeaderInfo info, string maSoThue)
        {
            try
            {
                string headerPath = HTKKConfig.DATAFILES + "\\" + maSoThue + "\\HEADER.xml";
                if (File.Exists(headerPath))
                {
                    // mst is assigned before the reflection copy, so a Cell whose PropertyInfo is
                    // mst overrides this value.
                    info.mst = maSoThue;

                    XmlDocument xDocument = new XmlDocument();
                    xDocument.LoadXml(HTKKFile.LoadFile(headerPath));
                    XmlNodeList nodeList = xDocument.GetElementsByTagName("Cell");
                    Dictionary<string, string> dictHeaderInfo = new Dictionary<string, string>();
                    String propertyName;
                    String propertyValue;
                    foreach (XmlNode node in nodeList)
                    {
                        if (!String.IsNullOrEmpty(node.Attributes["PropertyInfo"].Value))
                        {
                            propertyName = node.Attributes["PropertyInfo"].Value;
                            propertyValue = node.Attributes["Value"].Value;
                            dictHeaderInfo.Add(propertyName, propertyValue);
                        }
                    }

                    Type type = typeof(HTKKHeaderInfo);
                    PropertyInfo[] properties = type.GetProperties();

                    foreach (PropertyInfo property in properties)
                    {
                        if (dictHeaderInfo.ContainsKey(property.Name))
                            property.SetValue(info, dictHeaderInfo[property.Name], null);
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                info = null;
            }
        }

    }
}
