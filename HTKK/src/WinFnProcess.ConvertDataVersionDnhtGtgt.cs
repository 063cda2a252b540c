/*
 * Migrates a taxpayer's saved declaration XML files, kept in the DATAFILES folder under the
 * taxpayer's mst, to newer template layouts. Each ConverData method loads the new-version
 * template, copies in rows the user's file lacks or shifts index references, stamps the app
 * version, saves the result under the new version suffix and moves the original into the BK
 * subfolder. RenameDatafileIfError renames 05_TNDN_TT80 files by inserting a CN tag taken from one
 * of their cells. UpdateRestartConvertData writes a Restart value into ConvertVersion.xml, and the
 * positions GetViTriThayDoi returns can serve as the index list InsertRowsValue splices in. Every
 * method logs exceptions through HTKKFile.Log instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Web;
using TAX.HTKK.Business;
namespace HTKK
{
    public partial class WinFnProcess
    {
        /// <summary>
        /// Rename lai file data neu co loi va loi khong co CN1 hoac CN2
        /// </summary>
        public static void RenameDatafileIfError()
        {            
            // One try covers the whole scan, so an exception on any file (unreadable XML, missing
            // attribute) stops the remaining files and is only logged at the catch.
            try
            {
                // The BK folder is created first so that the moves below have a destination for
                // the originals once their renamed copies are written.
                string pathDatafileBK = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                if (!Directory.Exists(pathDatafileBK)) Directory.CreateDirectory(pathDatafileBK);

                DirectoryInfo dir = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                // The pattern matches every .xml name containing 05_TNDN_TT80, so each matching
                // name has at least two underscores and splits into three or more parts below.
                foreach (FileInfo fileTK in dir.GetFiles("*05_TNDN_TT80*.xml"))
                {
                    // Names that already hold CN1 or CN2 are skipped, so running the method again
                    // leaves files it has renamed alone.
                    if (fileTK.Name.IndexOf("CN1") >= 0 || fileTK.Name.IndexOf("CN2") >= 0) continue;
                    XmlDocument xmlTK = new XmlDocument();
                    xmlTK.Load(fileTK.FullName);
                    XmlNodeList nodeCellTK = xmlTK.SelectNodes("/Sections/Section/Cells/Cell");
                    // A file with no Section/Cells/Cell nodes has nothing to read the tag from and
                    // is left as it is.
                    if (nodeCellTK != null && nodeCellTK.Count == 0) continue;
                    // Only the first cell whose Path is exactly path_AA_22 counts. If there is
                    // none, the file is neither renamed nor moved.
                    XmlNode cell22TK = nodeCellTK.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value == "path_AA_22");

                    if (cell22TK != null)
                    {
                        // The cell's Value becomes the tag, e.g. Value "1" gives "CN1". A cell
                        // lacking a Value attribute throws here and ends the whole scan.
                        string strLanBS = "CN" + cell22TK.Attributes["Value"].Value;
                        // The tag is inserted as a new segment before the second-to-last '_' part.
                        // For "a_b_c.xml" the loop builds "a_CN1_b_c.xml_" and the trailing '_' is
                        // cut at the Substring step.
                        string[] fileTKArray = fileTK.Name.Split('_');
                        string newFileTkName = "";
                        for (int i = 0; i < fileTKArray.Length; i++)
                        {
                            if (i == fileTKArray.Length - 2)
                            {
                                newFileTkName += strLanBS+"_";
                            }
                            newFileTkName += fileTKArray[i] + "_";
                        }
                        newFileTkName = newFileTkName.Substring(0, newFileTkName.Length - 1);
                        // The document is saved unchanged under the new name in the same folder.
                        // Only the file name differs from the original.
                        using (XmlTextWriter writer = new XmlTextWriter(fileTK.DirectoryName + "\\" + newFileTkName, Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            xmlTK.Save(writer);

                            //Di chuyen file
                            try
                            {
                                // The original keeps its old name inside BK. fileTK.Name still
                                // holds that old name afterwards, because the move goes through
                                // Directory.Move rather than the FileInfo.
                                string newPathFileBk = fileTK.DirectoryName + "\\BK\\" + fileTK.Name;
                                // Directory.Move also moves a single file. It throws if a file of
                                // that name already exists in BK. The empty catch then leaves the
                                // original beside its renamed copy and lets the scan go on.
                                Directory.Move(fileTK.FullName, newPathFileBk);
                            }
                            catch
                            {
                            }
                        }

                        //Xu ly file BS
                        if (fileTK.Name.IndexOf("bs") >= 0)
                        {
                            string fileBSPrefix = fileTK.Name.Substring(0, 3);
                            // Companion KHBS files are found by the first three characters of the
                            // main file's name. Each one gets the same CN tag as the main file
                            // instead of reading its own cell.
                            foreach (FileInfo fileBS in dir.GetFiles(fileTK.Name.Substring(0, 3) + "*KHBS*05_TNDN_TT80*.xml"))
                            {
                                if (fileBS.Name.IndexOf("CN1") >= 0 || fileBS.Name.IndexOf("CN2") >= 0) continue;
                                // The companion is loaded only to be resaved under its new name,
                                // with the same split and insert rule as above.
                                XmlDocument xmlBS = new XmlDocument();
                                xmlBS.Load(fileBS.FullName);

                                string[] fileBSArray = fileBS.Name.Split('_');
                                string newFileBSName = "";
                                for (int i = 0; i < fileBSArray.Length; i++)
                                {
                                    if (i == fileBSArray.Length - 2)
                                    {
                                        newFileBSName += strLanBS + "_";
                                    }
                                    newFileBSName += fileBSArray[i] + "_";
                                }
                                newFileBSName = newFileBSName.Substring(0, newFileBSName.Length - 1);
                                using (XmlTextWriter writer = new XmlTextWriter(fileBS.DirectoryName + "\\" + newFileBSName, Encoding.UTF8))
                                {
                                    writer.Formatting = Formatting.Indented;
                                    xmlBS.Save(writer);

                                    //Di chuyen file
                                    try
                                    {
                                        string newPathFileBk = fileBS.DirectoryName + "\\BK\\" + fileBS.Name;
                                        Directory.Move(fileBS.FullName, newPathFileBk);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging keeps the failure from reaching the caller, so a partly finished scan
                // looks the same to the caller as a completed one.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the Restart attribute of the first Item in INTERFACE_INI\ConvertVersion.xml whose
        /// DataFileName equals dataFileName. restartTo is the value written, and restartFrom only
        /// decides whether anything happens.
        /// </summary>
        public static void UpdateRestartConvertData(string dataFileName, int restartFrom, int restartTo)
        {
            try
            {
                // A restartFrom of zero means no update at all. Any other value, negative
                // included, goes on.
                if (restartFrom == 0) return;
                string configFile = HTKKConfig.INTERFACE_INI + "\\ConvertVersion.xml";
                XmlDocument xmlIni = new XmlDocument();
                // A missing config file is not created. The call then does nothing.
                if (File.Exists(configFile))
                {
                    xmlIni.Load(configFile);
                    XmlNodeList listNode = xmlIni.GetElementsByTagName("Item");

                    // The name comparison is exact and case-sensitive. An Item without a Restart
                    // attribute gets none added.
                    XmlNode resultNode = listNode.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["DataFileName"] != null && x.Attributes["DataFileName"].Value == dataFileName);

                    if (resultNode != null && resultNode.Attributes["Restart"] != null) resultNode.Attributes["Restart"].Value = restartTo.ToString();

                    // The whole file is rewritten indented even when no Item matched, so only its
                    // formatting can change in that case.
                    using (XmlTextWriter writer = new XmlTextWriter(configFile, Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        xmlIni.Save(writer);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Rewrites every RowData child of elemOld in place to the new column layout and returns
        /// elemOld. Positions listed in listIndexAddNew take the value from the first RowData of
        /// elemNew, and the other positions take the old values in order. With new "a###b###c###d",
        /// old "x###y" and list {1,3}, the result is "x###b###y###d". Any exception, such as a
        /// missing RowData in elemNew or too few old values, returns null.
        /// </summary>
        public static System.Xml.XmlNode InsertRowsValue(XmlNode elemNew, XmlNode elemOld, List<int> listIndexAddNew)
        {
            try
            {
                //Cong them cac dong neu co mo rong 2
                if (listIndexAddNew.Count > 0)
                {
                    #region inserrt cac dong com vao file kich hoat truoc

                    // Only the first RowData of elemNew serves as the source of new values, and it
                    // is applied to every old row.
                    XmlNode rdnew = elemNew.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name == "RowData");
                    List<XmlNode> listRowDataOld = elemOld.ChildNodes.Cast<XmlNode>().Where(x => x.Name == "RowData").ToList();
                    foreach (XmlNode rowDataOld in listRowDataOld)
                    {
                        List<string> listInnerTextNew = GeneralFunctions.SplitString2(rdnew.InnerText, "###");
                        List<string> listInnerTextOld = GeneralFunctions.SplitString2(rowDataOld.InnerText, "###");
                        List<string> listDataMerge = new List<string>();
                        // j walks the old values separately from i, so the old data moves right by
                        // one for each inserted position before it.
                        int j = 0;
                        for (int i = 0; i < listInnerTextNew.Count; i++)
                        {
                            // Contains is used, so duplicate indexes in the list change nothing.
                            // Indexes at or beyond the new row's length are never reached.
                            if (!listIndexAddNew.Contains(i))
                            {
                                // This throws when the old row has fewer values than the number of
                                // positions not in the list. The catch then returns null, after
                                // earlier rows have already been rewritten.
                                listDataMerge.Add(listInnerTextOld[j]);
                                j++;
                            }
                            else listDataMerge.Add(listInnerTextNew[i]);
                        }
                        rowDataOld.InnerText = GeneralFunctions.ListToString(listDataMerge, "###");
                    }

                    #endregion
                }
                // An empty list returns elemOld untouched.
                return elemOld;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the cell positions, within each RowInfo of elemNew, whose Path has no match in
        /// the old node at the same child index. The list holds positions only and does not record
        /// which row they came from.
        /// </summary>
        public static List<int> GetViTriThayDoi(XmlNode elemNew, XmlNode elemOld)
        {
            List<int> result = new List<int>();
            try
            {
                //So sanh lay ra thu tu cac cot thay doi
                int k = 0;
                foreach (XmlNode rowInfoNew in elemNew.ChildNodes)
                {
                    if (rowInfoNew != null && rowInfoNew.Name == "RowInfo")
                    {
                        // l counts every cell of the row, including cells without a CellID, so the
                        // positions match the order of values in a row.
                        int l = 0;
                        foreach (XmlNode cellNew in rowInfoNew.ChildNodes)
                        {
                            string cellIdNew = cellNew.Attributes["CellID"] != null ? cellNew.Attributes["CellID"].Value.Trim() : "";
                            if (!string.IsNullOrEmpty(cellIdNew))
                            {
                                string pathNew = cellNew.Attributes["Path"] != null ? cellNew.Attributes["Path"].Value.Trim() : "";
                                // Iterating an XmlNode enumerates its children. If elemOld has
                                // fewer children than elemNew, ChildNodes[k] is null, the Cast
                                // throws, and the catch returns the positions found so far.
                                XmlNode cellOld = elemOld.ChildNodes[k].Cast<XmlNode>().FirstOrDefault(x => x.Attributes["CellID"] != null && x.Attributes["CellID"].Value == cellIdNew);//td
                                // The new Path is trimmed but the old attribute values are
                                // compared untrimmed.
                                XmlNode cellOld2 = elemOld.ChildNodes[k].Cast<XmlNode>().FirstOrDefault(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value == pathNew);//td

                                // A CellID miss alone never adds a position, because it adds only
                                // when the Path is also missing. A cell missing both therefore
                                // adds l twice, once here and once just below. InsertRowsValue
                                // ignores the repeat because it uses Contains.
                                if (cellOld == null || cellOld.Attributes["CellID"] == null)
                                {
                                    if (cellOld2 == null) result.Add(l);
                                }
                                if (cellOld2 == null)
                                {
                                    result.Add(l);
                                }
                            }
                            l++;
                        }
                    }
                    k++;
                }
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return result;
            }
        }

        /// <summary>
        ///     Hàm dùng để convert dữ liệu tờ khai Phiên bản 0.1.2 version 2 sang version 3 
        /// </summary>
        /// <param name="dataFileName">Tên tờ khai</param>
        public static void ConverDataVersion01DNHT(string dataFileName, string versionXmlOld, string versionXml)
        {
            // These names are declared outside the try so that the catch can log the last file
            // that was being converted.
            string fileNameTk = string.Empty;
            string fullNameTk = string.Empty;
            string fileNameNew = string.Empty;
            string fileNameConverted = string.Empty;
            string fileNamedelete = string.Empty;
            string fileTemplate = string.Empty;
            try
            {
                // dataFileName may hold several names separated by '~', and each drives its own
                // file search. The template path below uses the whole string, tildes included.
                string[] arrNameTk = dataFileName.Split('~');
                DirectoryInfo dir = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);

                string pathDatafileBK = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                if (!Directory.Exists(pathDatafileBK))
                    Directory.CreateDirectory(pathDatafileBK);

                // One template file, named after dataFileName and the target version, supplies the
                // rows to graft for every matching data file.
                fileTemplate = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + dataFileName + "_" + versionXml + ".xml";

                foreach (var itemNamelTk in arrNameTk)
                {
                    // Any .xml whose name contains the name part matches, and files whose names
                    // contain KHBS are skipped just below.
                    FileInfo[] listFileDNHT = dir.GetFiles("*" + itemNamelTk + "*.xml");
                    foreach (FileInfo fileTK in listFileDNHT)
                    {
                        if (fileTK.Name.Contains("KHBS"))
                        {
                            continue;
                        }

                        fileNameTk = fileTK.Name;
                        fullNameTk = fileTK.FullName;
                        fileNameNew = fileNameTk.Replace(itemNamelTk + "_", "");
                        // The version suffix is swapped, e.g. "X_2.xml" with old "2" and new "3"
                        // gives "X_3.xml". If a name lacks the old suffix, the result equals the
                        // name itself, the existence check finds that same file, and the file is
                        // skipped.
                        fileNameConverted = fileNameTk.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNamedelete = fileTK.DirectoryName + "\\BK\\" + fileNameTk;
                        // A converted file that already exists means this one is done, which makes
                        // repeated runs skip it.
                        if (File.Exists(fileTK.DirectoryName + "\\" + fileNameConverted))
                        {
                            continue;
                        }

                        #region convert 1 file..

                        //xmlTKDNHT file XML cua tờ khai Phuong an ban dau
                        XmlDocument xmlTKDNHT = new XmlDocument();
                        // A missing template returns from the whole method, not just this file.
                        // Files converted earlier in the loop stay converted.
                        if (!File.Exists(fileTemplate)) return;
                        xmlTKDNHT.Load(fileTemplate);
                        XmlNodeList nodeTKNew = xmlTKDNHT.SelectNodes("/Sections/Section");

                        //xmlConverted Tờ khai data nguoi dung
                        XmlDocument xmlConverted = new XmlDocument();
                        xmlConverted.Load(fullNameTk);
                        XmlNodeList nodeConverted = xmlConverted.SelectNodes("/Sections/Section");

                        #region chuyen trang 03, 03-1,03-5

                        /// --- Trang 03 -- PHẦN I: CÁC CHỈ TIÊU TỔNG HỢP TỪ BẢNG PHÂN BỔ
                        XmlNode nodes3 = nodeConverted.Item(1);

                        // Exactly 23 children marks the layout to upgrade. Any other count skips
                        // every edit below, but the file is still stamped, saved under the new
                        // name and moved to BK.
                        if (nodes3.ChildNodes[0].ChildNodes.Count == 23)
                        {
                            XmlNode sectionxmlTKDNHT = nodeTKNew.Item(1).ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT = sectionxmlTKDNHT.ChildNodes;

                            // i from 0 to 9 copies template children 23 through 32, the ten rows
                            // that follow the existing 23.
                            for (int i = 0; i <= 9; i++)
                            {
                                XmlNode elemNode = elemListxmlTKDNHT.Item(i + 23);
                                XmlNode cloneNode = elemNode.Clone();
                                // Nodes from the template document must be imported into
                                // xmlConverted before they can be inserted there. ImportNode with
                                // deep set to true copies the whole subtree.
                                XmlNode rowCell3 = xmlConverted.ImportNode(cloneNode, true);

                                // Each insert goes after the current last child, so the ten rows
                                // keep their template order.
                                nodes3.ChildNodes[0].InsertAfter(rowCell3, nodes3.ChildNodes[0].LastChild);
                            }

                            #region -- PHẦN II: TRÍCH CÔNG CỤ, DỤNG CỤ, TSCĐ, HÀNG KHUYẾN MẠI, QUÀ TẶNG  NỘP TẠI CƠ QUAN THUẾ ĐƠN VỊ TRỰC THUỘC
                            // With 23 rows now ahead of the added ones, the references in the
                            // following sections are moved up by the same 23.
                            nodes3 = nodeConverted.Item(2);
                            XmlNode sectionxmlTKDNHT2 = nodes3.ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT2 = sectionxmlTKDNHT2.ChildNodes;

                            XmlNode cellNode = null;
                            for (int i = 0; i <= 11; i++)
                            {
                                cellNode = elemListxmlTKDNHT2.Item(i);
                                string cellID2 = cellNode.Attributes["CellID2"].Value;
                                if (!cellID2.Equals(""))
                                {
                                    string[] arrCellID2 = cellID2.Split('_');
                                    // Only the first two '_' parts survive: "A_5" becomes "A_28",
                                    // and "A_5_B" also becomes "A_28". A child without a CellID2
                                    // attribute throws and ends the method.
                                    cellNode.Attributes["CellID2"].Value = arrCellID2[0] + "_" + (ConvertHelpers.ConvertToInt(arrCellID2[1], 0) + 23);

                                }
                            }
                            #endregion

                            #region -- PHẦN III: XÁC ĐỊNH SỐ NỘP CỦA ĐƠN VỊ TRỰC THUỘC
                            nodes3 = nodeConverted.Item(3);
                            XmlNode sectionxmlTKDNHT3 = nodes3.ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT3 = sectionxmlTKDNHT3.ChildNodes;

                            // Here the reference is the child's inner XML itself, read as an
                            // integer. Children 1 and 3 are shifted, e.g. "7" becomes "30", and
                            // empty content is left as it is.
                            cellNode = elemListxmlTKDNHT3.Item(1);
                            string ValueCell = cellNode.InnerXml;
                            if (!ValueCell.Equals(""))
                            {
                                cellNode.InnerXml = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(ValueCell, 0) + 23);
                            }

                            cellNode = elemListxmlTKDNHT3.Item(3);
                            ValueCell = cellNode.InnerXml;
                            if (!ValueCell.Equals(""))
                            {
                                cellNode.InnerXml = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(ValueCell, 0) + 23);
                            }
                            #endregion

                            #region - Tính số thuế thu nhập doanh nghiệp còn phải nộp phân bổ cho đơn vị trực tiếp hạch toán (23= 20 + IV+ V )
                            nodes3 = nodeConverted.Item(4);
                            XmlNode sectionxmlTKDNHT4 = nodes3.ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT4 = sectionxmlTKDNHT4.ChildNodes;

                            // Only the first two children of this section hold CellID2 references
                            // that need shifting.
                            for (int i = 0; i <= 1; i++)
                            {
                                cellNode = elemListxmlTKDNHT4.Item(i);
                                string cellID2 = cellNode.Attributes["CellID2"].Value;
                                if (!cellID2.Equals(""))
                                {
                                    string[] arrCellID2 = cellID2.Split('_');
                                    cellNode.Attributes["CellID2"].Value = arrCellID2[0] + "_" + (ConvertHelpers.ConvertToInt(arrCellID2[1], 0) + 23);

                                }
                            }
                            #endregion

                            #region - Tính số thuế thu nhập doanh nghiệp còn phải nộp phân bổ cho đơn vị trực tiếp hạch toán (cả trong và ngoài tỉnh)
                            nodes3 = nodeConverted.Item(5);
                            XmlNode sectionxmlTKDNHT5 = nodes3.ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT5 = sectionxmlTKDNHT5.ChildNodes;

                            // The first twelve children of this section are shifted the same way.
                            for (int i = 0; i <= 11; i++)
                            {
                                cellNode = elemListxmlTKDNHT5.Item(i);
                                string cellID2 = cellNode.Attributes["CellID2"].Value;
                                if (!cellID2.Equals(""))
                                {
                                    string[] arrCellID2 = cellID2.Split('_');
                                    cellNode.Attributes["CellID2"].Value = arrCellID2[0] + "_" + (ConvertHelpers.ConvertToInt(arrCellID2[1], 0) + 23);

                                }
                            }
                            #endregion

                            #region- Tính số thuế thu nhập doanh nghiệp còn phải nộp ngân sách Nhà nước
                            XmlNode nodes6 = nodeConverted.Item(6);
                            XmlNode sectionxmlTKDNHT6 = nodes6.ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT6 = sectionxmlTKDNHT6.ChildNodes;

                            // As in the third section, the inner XML of children 1 and 3 is
                            // shifted by 23.
                            cellNode = elemListxmlTKDNHT6.Item(1);
                            ValueCell = cellNode.InnerXml;
                            if (!ValueCell.Equals(""))
                            {
                                cellNode.InnerXml = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(ValueCell, 0) + 23);
                            }

                            cellNode = elemListxmlTKDNHT6.Item(3);
                            ValueCell = cellNode.InnerXml;
                            if (!ValueCell.Equals(""))
                            {
                                cellNode.InnerXml = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToInt(ValueCell, 0) + 23);
                            }
                            #endregion

                            #region - Tính số thuế thu nhập doanh nghiệp còn phải nộp ngân sách Nhà nước (trong tỉnh)
                            XmlNode nodes7 = nodeConverted.Item(7);
                            XmlNode sectionxmlTKDNHT7 = nodes7.ChildNodes[0];
                            XmlNodeList elemListxmlTKDNHT7 = sectionxmlTKDNHT7.ChildNodes;
                            // The first five children of the last section shifted here get the
                            // same CellID2 offset.
                            for (int i = 0; i <= 4; i++)
                            {
                                cellNode = elemListxmlTKDNHT7.Item(i);
                                string cellID2 = cellNode.Attributes["CellID2"].Value;
                                if (!cellID2.Equals(""))
                                {
                                    string[] arrCellID2 = cellID2.Split('_');
                                    cellNode.Attributes["CellID2"].Value = arrCellID2[0] + "_" + (ConvertHelpers.ConvertToInt(arrCellID2[1], 0) + 23);

                                }
                            }
                            #endregion
                        }

                        #endregion

                        //cap nhat version file
                        xmlConverted.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);

                        // The converted file goes to the same taxpayer folder that was scanned,
                        // under the new-version name.
                        string fileToSave = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileNameConverted;
                        using (XmlTextWriter writer = new XmlTextWriter(fileToSave, System.Text.Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            xmlConverted.Save(writer);
                        }
                        // The original is moved only after the converted file is written. If the
                        // move throws, the catch ends the run, and on the next run the existing
                        // converted file makes the loop skip this original.
                        Directory.Move(fullNameTk, fileNamedelete);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The second log line names the data file that was in progress, taken from
                // fullNameTk.
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + fullNameTk);
            }
        }

        /// <summary>
        ///     Hàm dùng để convert dữ liệu tờ khai Phiên bản 0.4.0 version 3 sang version  4
        /// </summary>
        /// <param name="dataFileName">Tên tờ khai</param>
        public static void ConverDataVersion04GTGT(string dataFileName, string versionXmlOld, string versionXml)
        {
            string fileNameTk = string.Empty;
            string fullNameTk = string.Empty;
            string fileNameNew = string.Empty;
            string fileNameConverted = string.Empty;
            string fileNamedelete = string.Empty;
            string fileTemplate = string.Empty;
            try
            {
                // This follows the same search, skip, save and move steps as the DNHT converter.
                // Only the structural edit differs.
                string[] arrNameTk = dataFileName.Split('~');
                DirectoryInfo dir = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);

                string pathDatafileBK = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                if (!Directory.Exists(pathDatafileBK)) Directory.CreateDirectory(pathDatafileBK);
                fileTemplate = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + dataFileName + "_" + versionXml + ".xml";
                foreach (var itemNamelTk in arrNameTk)
                {
                    FileInfo[] listFileGTGT = dir.GetFiles("*" + itemNamelTk + "*.xml");
                    foreach (FileInfo fileTK in listFileGTGT)
                    {
                        if (fileTK.Name.Contains("KHBS"))
                        {
                            continue;
                        }

                        fileNameTk = fileTK.Name;
                        fullNameTk = fileTK.FullName;
                        fileNameNew = fileNameTk.Replace(itemNamelTk + "_", "");
                        fileNameConverted = fileNameTk.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNamedelete = fileTK.DirectoryName + "\\BK\\" + fileNameTk;
                        if (File.Exists(fileTK.DirectoryName + "\\" + fileNameConverted))
                        {
                            continue;
                        }

                        #region convert 1 file..

                        //xmlTKGTGT file XML cua tờ khai Phuong an ban dau
                        XmlDocument xmlTKGTGT = new XmlDocument();
                        // A missing template ends the whole method, including any names still left
                        // in arrNameTk.
                        if (!File.Exists(fileTemplate)) return;
                        xmlTKGTGT.Load(fileTemplate);
                        XmlNodeList nodeTKNew = xmlTKGTGT.SelectNodes("/Sections/Section");

                        //xmlConverted Tờ khai data nguoi dung
                        XmlDocument xmlConverted = new XmlDocument();
                        xmlConverted.Load(fullNameTk);
                        XmlNodeList nodeConverted = xmlConverted.SelectNodes("/Sections/Section");

                        #region chuyen trang NDT05-1-4

                        /// --- Trang NDT05-1-4 --
                        XmlNode nodes3 = nodeConverted.Item(2);

                        // Exactly nine children marks the layout to upgrade. The template's tenth
                        // child, index 9, is appended as the new last row, and no references are
                        // shifted.
                        if (nodes3.ChildNodes[0].ChildNodes.Count == 9)
                        {
                            XmlNode sectionxmlTKGTGT = nodeTKNew.Item(2).ChildNodes[0];
                            XmlNodeList elemListxmlTKGTGT = sectionxmlTKGTGT.ChildNodes;

                            XmlNode elemNode = elemListxmlTKGTGT.Item(9);
                            XmlNode cloneNode = elemNode.Clone();
                            // The row is imported because it comes from the template document.
                            XmlNode rowCell3 = xmlConverted.ImportNode(cloneNode, true);

                            nodes3.ChildNodes[0].InsertAfter(rowCell3, nodes3.ChildNodes[0].LastChild);
                        }

                        #endregion                       

                        //cap nhat version file
                        xmlConverted.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);

                        string fileToSave = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileNameConverted;
                        using (XmlTextWriter writer = new XmlTextWriter(fileToSave, System.Text.Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            xmlConverted.Save(writer);
                        }
                        Directory.Move(fullNameTk, fileNamedelete);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + fullNameTk);
            }
        }

        /// <summary>
        ///     Hàm dùng để convert dữ liệu tờ khai Phiên bản 0.1.1 version 1 sang version 2
        /// </summary>
        /// <param name="dataFileName">Tên tờ khai</param>
        public static void ConverDataVersion01GTGT(string dataFileName, string versionXmlOld, string versionXml)
        {
            string fileNameTk = string.Empty;
            string fullNameTk = string.Empty;
            string fileNameNew = string.Empty;
            string fileNameConverted = string.Empty;
            string fileNamedelete = string.Empty;
            string fileTemplate = string.Empty;

            try
            {
                // This follows the same search and move steps as the other converters, but here
                // the two appended rows are filled in from the user's data.
                string[] arrNameTk = dataFileName.Split('~');
                DirectoryInfo dir = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);

                string pathDatafileBK = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                if (!Directory.Exists(pathDatafileBK)) Directory.CreateDirectory(pathDatafileBK);
                fileTemplate = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + dataFileName + "_" + versionXml + ".xml";
                foreach (var itemNamelTk in arrNameTk)
                {
                    FileInfo[] listFileGTGT = dir.GetFiles("*" + itemNamelTk + "*.xml");
                    foreach (FileInfo fileTK in listFileGTGT)
                    {
                        if (fileTK.Name.Contains("KHBS"))
                        {
                            continue;
                        }

                        fileNameTk = fileTK.Name;
                        fullNameTk = fileTK.FullName;
                        fileNameNew = fileNameTk.Replace(itemNamelTk + "_", "");
                        fileNameConverted = fileNameTk.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNamedelete = fileTK.DirectoryName + "\\BK\\" + fileNameTk;
                        if (File.Exists(fileTK.DirectoryName + "\\" + fileNameConverted))
                        {
                            continue;
                        }

                        #region convert 1 file..

                        //xmlTKGTGT file XML cua tờ khai Phuong an ban dau
                        XmlDocument xmlTKGTGT = new XmlDocument();
                        // A missing template ends the whole method here too.
                        if (!File.Exists(fileTemplate)) return;
                        xmlTKGTGT.Load(fileTemplate);
                        XmlNodeList nodeTKNew = xmlTKGTGT.SelectNodes("/Sections/Section");

                        //xmlConverted Tờ khai data nguoi dung
                        XmlDocument xmlConverted = new XmlDocument();
                        xmlConverted.Load(fullNameTk);
                        XmlNodeList nodeConverted = xmlConverted.SelectNodes("/Sections/Section");

                        #region chuyen trang 01-2/GTGT

                        // The tieuMucHachToan cell value is read straight from the user's file,
                        // before its own document is edited.
                        string tieuMucHachToan = HTKKFile.GetValueByAttributes(fullNameTk, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tieuMucHachToan']");
                        string value7 = "";
                        string value7Text = "";
                        // The relative path is resolved against the current working directory, and
                        // the message file is opened again for each data file.
                        XMLMessage _msg = new XMLMessage("../Project/Message.xml");
                        // Codes 1701, 1704 and 1705 map to "07", "08" and "09", each with its own
                        // message text. Any other code leaves both values empty, and those empty
                        // values are still written into the new rows.
                        if (tieuMucHachToan.Equals("1701"))
                        {
                            value7 = "07";
                            value7Text = _msg.GetMessage("0519");
                        }
                        else if (tieuMucHachToan.Equals("1704"))
                        {
                            value7 = "08";
                            value7Text = _msg.GetMessage("0520");
                        }
                        else if (tieuMucHachToan.Equals("1705"))
                        {
                            value7 = "09";
                            value7Text = _msg.GetMessage("0521");
                        }

                        /// --- Trang 01-2/GTGT --
                        XmlNode nodes2 = nodeConverted.Item(2);

                        // Exactly twelve children in the first child of the third Section marks
                        // the old layout. Template children 12 and 13 are appended in that order.
                        if (nodes2.ChildNodes[0].ChildNodes.Count == 12)
                        {
                            XmlNode sectionxmlTKGTGT = nodeTKNew.Item(2).ChildNodes[0];
                            XmlNodeList elemListxmlTKGTGT = sectionxmlTKGTGT.ChildNodes;

                            XmlNode elemNode = elemListxmlTKGTGT.Item(12);
                            XmlNode cloneNode = elemNode.Clone();
                            XmlNode rowCell = xmlConverted.ImportNode(cloneNode, true);
                            // The first appended row gets the message text. The row must carry a
                            // Value attribute, or this throws and ends the method.
                            rowCell.Attributes["Value"].Value = value7Text;
                            nodes2.ChildNodes[0].InsertAfter(rowCell, nodes2.ChildNodes[0].LastChild);

                            elemNode = elemListxmlTKGTGT.Item(13);
                            cloneNode = elemNode.Clone();
                            rowCell = xmlConverted.ImportNode(cloneNode, true);
                            // The second appended row gets the two-digit code.
                            rowCell.Attributes["Value"].Value = value7;
                            nodes2.ChildNodes[0].InsertAfter(rowCell, nodes2.ChildNodes[0].LastChild);
                        }

                        #endregion

                        //cap nhat version file
                        xmlConverted.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);

                        string fileToSave = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileNameConverted;
                        using (XmlTextWriter writer = new XmlTextWriter(fileToSave, System.Text.Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            xmlConverted.Save(writer);
                        }
                        // The original goes to BK only after the converted copy is saved, as in
                        // the other converters.
                        Directory.Move(fullNameTk, fileNamedelete);
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + fullNameTk);
            }
        }
    }
}
