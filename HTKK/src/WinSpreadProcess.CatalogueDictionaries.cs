/*
 * Builds code-to-name dictionaries for drop-downs and lookups in the declaration spreadsheet, and
 * provides helpers that insert rows into a FarPoint SheetView. Most dictionary methods load one
 * XML catalogue under HTKKConfig.INTERFACE_INI, take the Value attribute of each Item element,
 * split it on "###" and map one segment to another. GetDMTieuMucKHBS and GetDMToKhaiPhuLucKHBS
 * instead read the mapping for the current declaration, found by WinSettings.ToKhaiInfo.MenuID
 * through WinFnProcess.GetMCT01; the first of them can also read cells of the open form.
 * GetDMNoiCap inverts HTKKWinDictionaryDiaDanh.NoiCap. Every dictionary method catches any
 * exception, logs it with HTKKFile.Log and returns null, so callers must treat null as failure,
 * which is distinct from an empty dictionary. The row helpers grow a sheet, and two of them also
 * shift the stored cell positions of a HTKKCMCSheetInfo so those positions keep matching the
 * sheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;

using TAX.HTKK.Utilities.Core;
using System.IO;

using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Entity;
using System.Linq;
using TAX.HTKK.Utilities;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        #region Dictionary

        /// <summary>
        /// Lay danh muc tieu muc khai bo sung truc tiep tu to khai
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMTieuMucKHBS(FpSpread winFpForm)
        {
            // Builds the list from two kinds of mapping node. Nodes with a MaTieuMuc attribute
            // give a fixed code and name. Nodes without one point at a table column on the form,
            // and each cell text in that column becomes both key and value. Any exception, for
            // example a SheetIndex that Convert.ToInt32 cannot parse, ends in the catch and gives
            // null instead of a partial list.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();
                // Looks up the node for the current declaration in MapMCT_TieuMuc.xml by
                // WinSettings.ToKhaiInfo.MenuID; the children of this node drive everything below.
                XmlNode xmlSelectedNode = WinFnProcess.GetMCT01("MapMCT_TieuMuc.xml", WinSettings.ToKhaiInfo.MenuID);

                // When no mapping exists for this declaration the result is an empty dictionary,
                // not null, so callers can tell "nothing configured" from a failure.
                if (xmlSelectedNode == null)
                    return dm;

                // Children are handled in document order, and that order decides which node wins
                // when two of them give the same code.
                foreach (XmlNode subNode in xmlSelectedNode.ChildNodes)
                {
                    // A missing or blank MaTieuMuc sends the node to the form-reading branch
                    // below. The value is trimmed, so spaces around it in the XML never become
                    // part of a key.
                    string strColIndexValue = (subNode.Attributes["MaTieuMuc"] == null) ? "" : subNode.Attributes["MaTieuMuc"].Value.Trim();

                    if (!string.IsNullOrEmpty(strColIndexValue))
                    {
                        string strTenTieuMuc = (subNode.Attributes["TenTieuMuc"] == null) ? "" : subNode.Attributes["TenTieuMuc"].Value.Trim();
                        string key = strColIndexValue;

                        // The first node with a given code wins. Later duplicates, and codes that
                        // have no TenTieuMuc, are skipped rather than throwing.
                        if (!dm.ContainsKey(key) && !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(strTenTieuMuc))
                            dm.Add(key, strTenTieuMuc);
                    }
                    else
                    {
                        // Without a form there are no cells to read, so table-driven nodes add
                        // nothing while fixed nodes still do.
                        if (winFpForm == null)
                            continue;

                        string maTieuMucPath = (subNode.Attributes["MaTieuMucPath"] == null) ? "" : subNode.Attributes["MaTieuMucPath"].Value.Trim();
                        string tablePath = (subNode.Attributes["TablePath"] == null) ? "" : subNode.Attributes["TablePath"].Value.Trim();
                        // SheetIndex is a zero-based position used for both winFpForm.Sheets and
                        // WinSettings.ToKhaiInfo.SheetInfos. When it is absent it stays -1, no
                        // sheet is taken and the table search is skipped.
                        int sheetArrayPosition = (subNode.Attributes["SheetIndex"] == null) ? -1 : Convert.ToInt32(subNode.Attributes["SheetIndex"].Value);
                        // sView is null only when SheetIndex is absent, and tablePosition then
                        // stays -1, so the null view is never reached by the cell read below.
                        SheetView sView = (sheetArrayPosition >= 0) ? winFpForm.Sheets[sheetArrayPosition] : null;

                        int tablePosition = -1;
                        // A table matches only when its TableName has exactly two ';'-separated
                        // parts and the text after the first ':' of the second part, up to any
                        // further ':', equals TablePath. For example, "T;P:/A/B" yields "/A/B".
                        // Names with one or three parts get an empty path and never match.
                        if (!string.IsNullOrEmpty(maTieuMucPath) && !string.IsNullOrEmpty(tablePath) && sheetArrayPosition >= 0)
                            tablePosition = WinSettings.ToKhaiInfo.SheetInfos[sheetArrayPosition].Tables.FindIndex(delegate(HTKKCMCTableInfo tab) 
                                {
                                    string iTabPath = string.Empty;
                                    if (tab.TableName.Split(';').Length == 2)
                                        iTabPath = tab.TableName.Split(';')[1].Split(':')[1];
                                    return iTabPath.Trim() == tablePath;
                                });


                        // A value of -1 here means the node gave no path, no sheet or no matching
                        // table, so the node is passed over.
                        if (tablePosition >= 0)
                        {
                            HTKKCMCTableInfo iTab = WinSettings.ToKhaiInfo.SheetInfos[sheetArrayPosition].Tables[tablePosition];
                            // The - 1 below turns this start row plus the row offset into a
                            // SheetView index. With a start of 12 and three entries in RowsValues,
                            // the cells read are at indices 11, 12 and 13, one per entry.
                            int iRowIndex = iTab.Location.DataLocationTemplateRowStart;
                            for (int rowIndex = 0; rowIndex < iTab.RowsValues.Count; rowIndex++)
                            {
                                // check empty
                                HTKKCMCTableCellInfo iCell = iTab.RowsInfo.Cells.FirstOrDefault(o => o.Path.Trim() == maTieuMucPath.TrimStart('/'));
                                // The column is found by matching a cell template's Path against
                                // MaTieuMucPath with its leading '/' removed. The lookup does not
                                // depend on rowIndex, so every row reads the same column, and when
                                // no template matches, every row is skipped.
                                if (iCell == null)
                                    continue;

                                // CellTemplate.ColIndex is shifted by one in the same way to give
                                // a zero-based column. The displayed Text is taken, not the
                                // underlying value, so what the user sees in the cell is what
                                // becomes the code.
                                strColIndexValue = sView.Cells[iRowIndex + rowIndex - 1, iCell.CellTemplate.ColIndex - 1].Text.Trim();

                                // A cell-sourced entry has no separate name, so its code doubles
                                // as its own label. Empty cells are dropped, and a repeated code
                                // keeps its first occurrence.
                                string strTenTieuMuc = strColIndexValue;
                                if (!dm.ContainsKey(strColIndexValue) && !string.IsNullOrEmpty(strColIndexValue) && !string.IsNullOrEmpty(strTenTieuMuc))
                                    dm.Add(strColIndexValue, strTenTieuMuc);
                            }
                        }
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                // The method name comes from reflection, so the log entry shows which list failed.
                // Returning null tells the caller the list could not be built at all.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lists the sheets that MapMCT.xml ties to the last sheet of the current declaration,
        /// keyed by their SheetIndex as text and valued by SheetName. A null result means an
        /// exception was logged.
        /// </summary>
        public static Dictionary<string, string> GetDMToKhaiPhuLucKHBS()
        {
            // Get So Sheet la phu luc KHBS
            try
            {
                // With N sheets, N - 1 is the index of the last sheet and N - 2 the index of the
                // one before it; for N = 5 these are 4 and 3.
                int iKHBSSheetCount = WinSettings.ToKhaiInfo.SheetInfos.Count - 1;
                int iKhBsPassingSheet = WinSettings.ToKhaiInfo.SheetInfos.Count - 2;
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlNode xmlSelectedNode = WinFnProcess.GetMCT01("MapMCT.xml", WinSettings.ToKhaiInfo.MenuID);

                // When there is no mapping the dictionary stays empty rather than becoming null.
                if (xmlSelectedNode != null)
                {
                    foreach (XmlNode subNode in xmlSelectedNode.ChildNodes)
                    {
                        // A node without SheetIndex gets -1, so its key becomes "-1".
                        int strPLCol = ((subNode.Attributes["SheetIndex"] == null) ? -1 : Convert.ToInt32(subNode.Attributes["SheetIndex"].Value));
                        string strName = (subNode.Attributes["SheetName"] == null) ? "" : subNode.Attributes["SheetName"].Value;
                        // A trimmed ToSheetIndex of "01-1" maps to the last-sheet index, any other
                        // value maps to the one before it, and a missing attribute maps to -1.
                        // Only nodes that land on the last sheet are kept: with 5 sheets, "01-1"
                        // gives 4 and is kept, while any other value gives 3 and is dropped. With
                        // zero sheets the last-sheet index is itself -1, so nodes without
                        // ToSheetIndex would also pass.
                        int iKHangkhongKBHS = ((subNode.Attributes["ToSheetIndex"] != null) ? ((subNode.Attributes["ToSheetIndex"].Value.Trim() == "01-1") ? iKHBSSheetCount : iKhBsPassingSheet) : -1);
                        if (iKHBSSheetCount == iKHangkhongKBHS)
                        {
                            // A duplicate SheetIndex keeps the first SheetName, and nodes without
                            // a name are not listed.
                            if (!dm.ContainsKey(strPLCol.ToString()) && !string.IsNullOrEmpty(strName))
                            {
                                dm.Add(strPLCol.ToString(), strName);
                            }
                        }
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach quoc gia
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMQuocGia()
        {
            // Each Item's Value is read as code###name. Regex.Split treats "###" literally because
            // it holds no pattern characters, and only the first two segments are used, so
            // "A###B###C" maps A to B.
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_Quoc_Gia_full.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                // A missing file returns null without logging, the same result as a failure, so
                // callers cannot tell the two apart from the return value.
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    // An Item without a Value attribute makes this line throw, and the catch turns
                    // that into null for the whole list.
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    // A value without "###" splits into a single segment, and that item is
                    // skipped.
                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        // Unlike the other Item-file readers here, this one tolerates repeated
                        // codes: the first name wins.
                        if (!dm.ContainsKey(strCode))
                            dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc noi cap
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMNoiCap()
        {
            // The result is NoiCap turned around, with each value becoming a key and each key
            // becoming a value. Two entries sharing a value would make Add throw, and the method
            // would then return null.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                //Load du lieu - danh sach noi cap
                Dictionary<string, string> dicTinhThanh = HTKKWinDictionaryDiaDanh.NoiCap;
                // Remove acts on the dictionary object returned by NoiCap itself, because no copy
                // is made here. Removing a key that is absent does nothing.
                dicTinhThanh.Remove("Cả nước");
                foreach (KeyValuePair<string, string> kvpTinhThanh in dicTinhThanh)
                {
                    //hien tai cac to khai dang dua vao gia tri cua item hon la key => se chinh sua khi to khai dua vao key
                    dm.Add(kvpTinhThanh.Value, kvpTinhThanh.Key);
                }

                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach quoc gia Viet Nam va Khac
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMQuocGiaVietNamKhac()
        {
            // Reads Catalogue_Quoc_Gia.xml with the same code###name layout as GetDMQuocGia but
            // without the duplicate check. A repeated code makes Add throw, and the catch returns
            // null instead of a partial list.
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_Quoc_Gia.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                // This check returns null without logging. A file that exists but is malformed
                // instead throws in Load, and that error is logged.
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach cac nuoc lang gieng
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMCacNuocLangGieng()
        {
            // Uses the same code###name parsing on Catalogue_Quoc_Gia_Lang_Gieng.xml. Items with
            // fewer than two segments are skipped, and a duplicate code ends the whole call with
            // null.
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_Quoc_Gia_Lang_Gieng.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc quoc tich
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMQuocTichFull()
        {
            // The key is the segment before the first "###" and the value is the segment after it;
            // anything past a second "###" is ignored.
            try
            {
                // Catalogue_Quoc_Tich_full.xml
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_Quoc_Tich_full.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                // Dic<code, desc>
                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }

                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        
        /// <summary>
        /// Lay danh muc phuong phap
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMPPLK()
        {
            // Loads Catalogue_PPDG_TNDN_ND20.xml. GetDMPPLKND132 does the same for
            // Catalogue_PPDG_TNDN_ND132.xml, so the caller picks the list by choosing which method
            // to call.
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_PPDG_TNDN_ND20.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc phuong phap
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMPPLKND132()
        {
            // Parsing is identical to GetDMPPLK and only the source file differs. An absent file
            // gives null rather than falling back to the other list.
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_PPDG_TNDN_ND132.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc nganh nghe kinh doanh
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetDMTM()
        {
            // Catalogue_DM_NNKD.xml holds several groups in one file. Each Value is read as
            // group###code###name, and only the "01_GTGT" group is kept.
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_DM_NNKD.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {

                        // Equals is ordinal and case-sensitive, so only the exact text matches. A
                        // matching item needs three segments, because with only two, index 2
                        // throws and the whole list comes back null. For example,
                        // "01_GTGT###X###Y" adds X mapped to Y, while "other###X###Y" is skipped.
                        if (strSpitListCode[0].Equals("01_GTGT"))
                        {
                            string strCode = strSpitListCode[1];
                            string strName = strSpitListCode[2];
                            dm.Add(strCode, strName);

                        }
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Collects the code-to-description pairs under every Map element of DM_DUNG_CHUNG.xml
        /// whose Controltype equals controlType, compared ordinally. No matching Map gives an empty
        /// dictionary. A missing file, any Map without Controltype, a child without Value or
        /// without "###", or a code repeated across the matching Maps each give null.
        /// </summary>
        public static Dictionary<string, string> GetDMDungChung(string controlType)
        {
            try
            {
                string strPath = HTKKConfig.INTERFACE_INI + @"\DM_DUNG_CHUNG.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                // GetElementsByTagName searches the whole document, so Map elements at any depth
                // are examined, and several Maps with the same Controltype are merged into one
                // dictionary.
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Map");
                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strControltype = xmlElement.Attributes["Controltype"].Value;
                    if (controlType == strControltype)
                    {
                        // Every child of a matching Map must be an element with a Value attribute.
                        // A comment node has no attributes and would end the call with null.
                        foreach (XmlNode subNode in xmlElement.ChildNodes)
                        {
                            string strVal = subNode.Attributes["Value"].Value;
                            string[] strSpitListCode = Regex.Split(strVal, "###");
                            string strCode = strSpitListCode[0];
                            string strDescription = strSpitListCode[1];
                            dm.Add(strCode, strDescription);
                        }
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //Lay danh muc md HHKT GTGT
        public static Dictionary<string, string> GetDMHangHoaGTGT()
        {
            try
            {
                // Loads DM_loai_HH_Dich_Vu.xml as code###name pairs. Items without "###" are
                // skipped, and a repeated code yields null.
                string strPath = HTKKConfig.INTERFACE_INI + @"\DM_loai_HH_Dich_Vu.xml";
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        //lay danh muc thue suat
        public static Dictionary<string, string> GetDMThueSuatGTGT(string ID)
        {
            try
            {
                // ID selects the file, and "01" and "71" each have their own catalogue. Any other
                // ID leaves the path empty; File.Exists("") is false, so the method returns null
                // without logging. A null ID throws on Equals, which is logged before null is
                // returned.
                string strPath = "";
                if (ID.Equals("01"))
                {
                    strPath = HTKKConfig.INTERFACE_INI + @"\DM_thue_suat_01_GTGT.xml";

                }
                else if (ID.Equals("71"))
                {
                    strPath = HTKKConfig.INTERFACE_INI + @"\DM_thue_suat_GTGT.xml";
                }
                Dictionary<string, string> dm = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(strPath))
                    return null;
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");

                    if (strSpitListCode.Length > 1)
                    {
                        string strCode = strSpitListCode[0];
                        string strName = strSpitListCode[1];
                        dm.Add(strCode, strName);
                    }
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach loai tem va ruou
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMLoaiTemRuou()
        {
            // There is no File.Exists check here. A missing file makes Load throw, which is logged
            // and returns null, so the result matches the checked readers but also leaves a log
            // entry.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_loai_Tem_ruou.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    // The code is the middle of three segments: "A###B###C" maps B to C and
                    // discards A. Every Item must have at least three segments, since nothing
                    // checks the length before indexing.
                    string strCode = strSpitListCode[1];
                    string strName = strSpitListCode[2];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh sach Diem Ghi Chu Ruou
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMGhiChuTemRuou()
        {
            // Takes the first two segments as code and text with no length check, so an Item
            // lacking "###" ends the call with null.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();
                string strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_ghi_chu_tem_ruou.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc loai tien te
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMLoaiTienTe()
        {
            // Reads Catalogue_don_vi_tien.xml. DMLoaiTienTeNew reads Catalogue_don_vi_tien_new.xml
            // the same way, and neither falls back to the other when its own file is missing or
            // broken.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_don_vi_tien.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc loai tien te
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMLoaiTienTeNew()
        {
            // A new dictionary is built on every call, so changes a caller makes to the result do
            // not reach other callers.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_don_vi_tien_new.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc thue suat
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMThueSuat()
        {
            // As in DMLoaiTemRuou, the code is the middle of three segments: "A###B###C" adds B
            // mapped to C. A value with fewer than three segments throws, and the whole call
            // returns null.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_thue_suat_HDDT.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[1];
                    string strName = strSpitListCode[2];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc tinh chat mo
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMMo()
        {
            // Reads DM_MO_KHOANG_SAN.xml as code###name with the first segment as key. A failing
            // Load, a missing Value attribute, a value without "###" and a duplicate code all end
            // in the catch.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\DM_MO_KHOANG_SAN.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc loai dat
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMLoaiDat()
        {
            // Keys and names are taken exactly as written, untrimmed, so any spaces around "###"
            // stay part of them.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_LoaiDat.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc hang dat
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMHangDat()
        {
            // Uses the same two-segment layout as DMLoaiDat, read from Catalogue_HangDat.xml.
            // Nothing here links entries of the two lists.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\Catalogue_HangDat.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc nganh kinh doanh NTNN
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMNnkdNtnn()
        {
            // Reads DM_NNKD_NTNN.xml with the code in the first segment. GetDMTM, by contrast,
            // takes its codes from the second segment of Catalogue_DM_NNKD.xml and filters them by
            // group.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\DM_NNKD_NTNN.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Lay danh muc Loai Tien Dk
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> DMLoaiTienDk()
        {
            // As with every catalogue reader in this region, the caller gets either the complete
            // list or null, never a list cut short by an error.
            try
            {
                Dictionary<string, string> dm = new Dictionary<string, string>();

                string strPath = "";
                strPath = HTKKConfig.INTERFACE_INI + @"\DM_LOAI_TIEN_DK.xml";
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.Load(strPath);
                XmlNodeList xmlElementList = xmlDocument.GetElementsByTagName("Item");

                foreach (XmlNode xmlElement in xmlElementList)
                {
                    string strVal = xmlElement.Attributes["Value"].Value;
                    string[] strSpitListCode = Regex.Split(strVal, "###");
                    string strCode = strSpitListCode[0];
                    string strName = strSpitListCode[1];
                    dm.Add(strCode, strName);
                }
                return dm;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Insert rows for SheetView
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="frRow">Copy From Row</param>
        /// <param name="frCol">Copy From Column</param>
        /// <param name="toRow">Copy To Row</param>
        /// <param name="toCol">Copy To Column</param>
        /// <param name="rowCount">Row Count</param>
        /// <param name="colCount">Column Count</param>
        public static void InsertTableRows(SheetView sView, int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount)
        {
            // Zero rows needs no insert and no copy. Without this return, Math.Log(0, 2) would be
            // negative infinity and the copy arithmetic below would be meaningless.
            if (rowCount == 0)
                return;
            // Rows.Add opens rowCount empty rows starting at index toRow, and the copies below
            // fill them from the template row.
            sView.Rows.Add(toRow, rowCount);
            // 2 to the power n is the largest power of two not above rowCount; for example, 5 rows
            // give n = 2, since 2^2 = 4.
            int n = (int)Math.Floor(Math.Log(rowCount, 2));
            // Each pass copies a block that starts at the template row frRow - 1 and is twice as
            // long as the last one, doubling the filled run. The doubling assumes frRow equals
            // toRow, so the template sits just above the new rows and each copied block is already
            // filled. For rowCount = 5, the passes copy 1 row to toRow and 2 rows to toRow + 1,
            // leaving template copies from toRow - 1 through toRow + 2.
            for (int i = 0; i < n; i++)
            {
                sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, i) - 1), toCol, (int)Math.Pow(2, i), colCount, false);
            }
            // The last copy fills the remainder: rowCount - 2^n + 1 rows starting at toRow + 2^n -
            // 1, which never exceeds the 2^n rows already filled. For rowCount = 5 it copies 2
            // rows to toRow + 3, ending at toRow + 4. For rowCount = 1 the loop is skipped and
            // this call copies the single row. Altogether 1000 rows take 10 copies instead of
            // 1000.
            sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, n) - 1), toCol, rowCount - (int)Math.Pow(2, n) + 1, colCount, false);
        }

        /// <summary>
        /// Insert rows for HTKKCMCSheetInfo
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="frRow">Copy From Row</param>
        /// <param name="frCol">Copy From Column</param>
        /// <param name="toRow">Copy To Row</param>
        /// <param name="toCol">Copy To Column</param>
        /// <param name="rowCount">Row Count</param>
        /// <param name="colCount">Column Count</param>
        /// <param name="sSYNEVELInfo">HTKKCMCSheetInfo</param>
        public static void InsertTableRows(SheetView sView, int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount, HTKKCMCSheetInfo sSYNEVELInfo)
        {
            // The sheet work is the same doubling copy as the overload above and relies on the
            // same frRow = toRow layout. Only the position update that follows is added.
            if (rowCount == 0)
                return;
            sView.Rows.Add(toRow, rowCount);
            int n = (int)Math.Floor(Math.Log(rowCount, 2));
            for (int i = 0; i < n; i++)
            {
                sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, i) - 1), toCol, (int)Math.Pow(2, i), colCount, false);
            }
            sView.CopyRange(frRow - 1, frCol, (int)(toRow + Math.Pow(2, n) - 1), toCol, rowCount - (int)Math.Pow(2, n) + 1, colCount, false);

            // The cell positions held in sSYNEVELInfo must follow the sheet. Static cells and every
            // table whose template starts below frRow move down by rowCount. If this were skipped,
            // later reads and writes by position would land rowCount rows too high.
            sSYNEVELInfo.IncrementStaticCell(frRow, rowCount);
            foreach (HTKKCMCTableInfo tab in sSYNEVELInfo.Tables)
            {
                // The test is strictly greater than, so a table whose template starts exactly at
                // frRow keeps its start. With frRow = 10 and rowCount = 3, a table starting at 14
                // moves to 17 and one starting at 10 stays.
                if (tab.Location.DataLocationTemplateRowStart > frRow)
                    tab.Increment(rowCount);
            }
        }

        /// <summary>
        /// Insert rows for HTKKCMCSheetInfo (Not Insert Row)
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="frRow">Copy From Row</param>
        /// <param name="frCol">Copy From Column</param>
        /// <param name="toRow">Copy To Row</param>
        /// <param name="toCol">Copy To Column</param>
        /// <param name="rowCount">Row Count</param>
        /// <param name="colCount">Column Count</param>
        /// <param name="sSYNEVELInfo">HTKKCMCSheetInfo</param>
        public static void InsertTableRowsLargeData(SheetView sView, int frRow, int frCol, int toRow, int toCol, int rowCount, int colCount, HTKKCMCSheetInfo sSYNEVELInfo)
        {
            // Zero rows leaves both the sheet and sSYNEVELInfo untouched.
            if (rowCount == 0)
                return;
            // Only blank rows are inserted and nothing is copied from the template, so the caller
            // must set the content and formatting of the new rows. This avoids the CopyRange calls
            // of InsertTableRows.
            sView.Rows.Add(toRow, rowCount);

            // Positions shift exactly as in the seven-argument InsertTableRows overload, so a
            // sheet grown either way ends with the same stored positions.
            sSYNEVELInfo.IncrementStaticCell(frRow, rowCount);
            foreach (HTKKCMCTableInfo tab in sSYNEVELInfo.Tables)
            {
                if (tab.Location.DataLocationTemplateRowStart > frRow)
                    tab.Increment(rowCount);
            }
        }
    }
}
