/*
 * Converts a taxpayer's saved declaration XML files from one form version to another, keeping a
 * backup of each original in a BK subfolder. For each form code in the '~'-separated list, every
 * matching data file that ends with the old version goes through at most one of two passes. One
 * pass handles main files with the main version pair, and the other handles KHBS files with the
 * KHBS pair. Types 2 and 3 only rename the file and restamp its Version. Types 5 and 6 first merge
 * the new XML template into the data: they insert a missing section, add missing cells and copy
 * changed cell attributes. Type 6 then reopens the saved file to remap place and tax office
 * entries and may rename it, while the singlePathAll flag, shared by all files of one form code,
 * keeps any later file of that code from being saved once an old file lacks a section the template
 * expects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using TAX.HTKK.Business;
using System.Xml.XPath;
using Ionic.Zip;
using System.Reflection;
using TAX.HTKK.ComputeHash;
using System.Security.Cryptography;

namespace HTKK
{
    #region WinFnProcess
    /// <summary>
    /// WinFnProcess
    /// </summary>
    /// <remarks>
    /// Class Name  : WinFnProcess
    /// Class Desc  : Class process tờ khai
    /// </remarks>
    public partial class WinFnProcess
    {
        /// <summary>
        /// Convert dữ liệu tờ khai từ version cũ sang version mới
        /// </summary>
        /// <param name="dataFileName">Danh sách tên file cần convert, phân cách bởi ~, vd: ~01A_GTGT_28~01B_GTGT_28</param>
        /// <param name="versionXmlOld">version của file cần convert</param>
        /// <param name="versionXmlNew">version để convert</param>
        /// <param name="convertType">convertType 2, 3: đổi version file; 5, 6: convert theo template mới; 6: chuyển đổi thêm địa bàn</param>
        /// <param name="insertSection">Vị trí chèn section từ template mới khi số section khác nhau</param>
        /// <param name="restart">Chỉ dùng để ghi log</param>
        /// <param name="versionXmlKHBSOld">version XmlOld KHBS</param>
        /// <param name="versionXmlKHBSNew">version XmlNew KHBS</param>
        /// <param name="versionApp">version ứng dụng</param>
        /// <param name="noRemoveAfterBK">true: copy file vào BK, false: chuyển file vào BK</param>
        /// <param name="prefix">prefix của file đã convert</param>
        public static void ConverDataVersionCommon(string dataFileName, string versionXmlOld, string versionXmlNew, string convertType, int insertSection, int restart, string versionXmlKHBSOld, string versionXmlKHBSNew, int versionApp, bool noRemoveAfterBK, string prefix)
        {
            // These are declared outside the try so the catch can log pathFileOld. Each is
            // reassigned per file and pass, so after a failure pathFileOld names the last file
            // picked up, or stays empty if the failure came before the first file.
            string pathFileOld = string.Empty;
            string fileName = string.Empty;
            string fileNameNew = string.Empty;
            string pathFileNew = string.Empty;
            string pathFileBak = string.Empty;
            string templateXmlNew = String.Empty;
            string singlePath = String.Empty;

            try
            {
                // dataFileName is split on '~'; empty entries, such as the one before a leading
                // '~', are dropped so that no entry matches every data file.
                string[] ab = dataFileName.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
                // All data files live in one folder per taxpayer, named by
                // WinSettings.HTKKHeaderInfo.mst under HTKKConfig.DATAFILES. The same folder path
                // is rebuilt below for new files, and its BK subfolder takes the backups.
                DirectoryInfo directory = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);

                //1.Kiểm tra đường dẫn BK, nếu chưa có thì tạo
                string directoryBK = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                // The BK folder must exist before the first backup copy or move below, since
                // neither File.Copy nor the move creates a missing directory.
                if (!Directory.Exists(directoryBK)) Directory.CreateDirectory(directoryBK);

                // Each form code s is handled on its own, with its own template path and its own
                // singlePathAll flag.
                foreach (string s in ab)
                {
                    templateXmlNew = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + s + "_" + versionXmlNew + ".xml";
                    // singlePathAll starts false for each form code. Once a missing old section
                    // sets it, it stays set for the remaining files of that code.
                    bool singlePathAll = false;

                    // The pattern matches any name that contains s, so the main file, its KHBS
                    // file and prefixed copies are all listed. GetFiles returns an array taken at
                    // this moment, so files written during the loop are not visited for this code.
                    foreach (FileInfo fi in directory.GetFiles("*" + s + "*.xml"))
                    {
                        // Only files still ending with the old main version go on. With
                        // versionXmlOld '282', a name ending '_282.xml' passes and one ending
                        // '_283.xml' is skipped. KHBS files must also end with this main version,
                        // even though pass 1 renames them with the KHBS pair.
                        if (!fi.Name.EndsWith(versionXmlOld + ".xml"))
                            continue;

                        //03_01_ND132_TNDN_TT80_285, xóa cell đặc biệt
                        if (fi.Name.IndexOf("03_01_ND132_TNDN_TT80") >= 0)
                            WinFnProcess.DeleteCellSameSInfoStatic(fi);


                        //Trường hợp ab[i] = DS_KHGD, xử lý convert bỏ dòng thì trong file DS_KHGD, DS_KHGD_KHBS
                        //Trường hợp ab[i] = 01A_GTGT_28, xử lý convert bỏ dòng thì trong file 01A_GTGT_28, KHBS_01A_GTGT_28
                        if (convertType == "2" || convertType == "3")
                        {
                            fileName = fi.Name;
                            pathFileOld = fi.FullName;
                            singlePath = fileName.Replace(s + "_", "");
                            // Pass 0 handles main files with the main version pair, and pass 1
                            // handles KHBS files with the KHBS pair. The name checks below send
                            // each file to at most one pass.
                            for (int i = 0; i < 2; i++)
                            {
                                string xmlOld = versionXmlOld;
                                string xmlNew = versionXmlNew;
                                // Without both KHBS versions, pass 1 is skipped, so KHBS files are
                                // left as they are.
                                if (i == 1 && (string.IsNullOrEmpty(versionXmlKHBSOld) || string.IsNullOrEmpty(versionXmlKHBSNew)))
                                    continue;
                                if (i == 1)
                                {
                                    xmlOld = versionXmlKHBSOld;
                                    xmlNew = versionXmlKHBSNew;
                                }

                                //check từng file convert để convert đúng version
                                if (i == 0 && fi.Name.Contains("KHBS"))
                                {
                                    continue;
                                }
                                if (i == 1 && !fi.Name.Contains("KHBS"))
                                {
                                    continue;
                                }

                                // With xmlOld '282' and xmlNew '283', 'A_282.xml' gives
                                // fileNameNew 'A_283.xml'. The backup name replaces '_283.xml'
                                // back, finds nothing, and so keeps 'A_282.xml'. If the name holds
                                // no '_' + xmlOld + '.xml', as when a KHBS version differs from
                                // the main one, fileNameNew equals fileName.
                                fileNameNew = fileName.Replace("_" + xmlOld + ".xml", "_" + xmlNew + ".xml");
                                pathFileBak = fi.DirectoryName + "\\BK\\" + fileName.Replace("_" + xmlNew + ".xml", "_" + xmlOld + ".xml");

                                //Nếu file Xml đã được convert sẽ không convert tiếp
                                if (!string.IsNullOrEmpty(prefix) && fileNameNew.IndexOf(prefix) >= 0)
                                {
                                    continue;
                                }
                                // Nếu file xml đã là version mới nhất mà convert thêm prefix thì không convert nữa
                                if (fileName.EndsWith(versionXmlNew + ".xml") && !string.IsNullOrEmpty(prefix) && fileNameNew.IndexOf(prefix) >= 0)
                                {
                                    continue;
                                }
                                // Nếu file xml đã là version mới nhất và không có convert prefix thì không convert nữa
                                if (fileName.EndsWith(versionXmlNew + ".xml") && string.IsNullOrEmpty(prefix))
                                {
                                    // The file already ends with versionXmlOld, so this matches
                                    // only when its name also ends with versionXmlNew, as when the
                                    // two versions are equal.
                                    continue;
                                }
                                //Load data file convert
                                XmlDocument xmlConvertData = new XmlDocument();
                                // The whole file is read into memory here, before the backup step
                                // can move the original away, so the save below still has its
                                // content.
                                xmlConvertData.Load(pathFileOld);

                                // pathFileNew is built from the same taxpayer folder that was
                                // listed, so the old and new names sit side by side.
                                pathFileNew = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileNameNew;

                                XmlNodeList sc = xmlConvertData.SelectNodes("/Sections");
                                // The check runs only when the root element is Sections and
                                // versionApp is positive. Dots are stripped before parsing, so a
                                // stored Version of '2.8.3' reads as 283, and with versionApp 283
                                // the pass is skipped as already current. A missing or non-numeric
                                // Version throws and ends the whole run through the catch.
                                if (sc.Count > 0 && versionApp > 0)
                                {
                                    string nversion = sc[0].Attributes["Version"].Value;
                                    nversion = nversion.Replace(".", "");
                                    if (Convert.ToInt32(nversion) >= versionApp)
                                        continue;
                                }
                                //Lưu bản sao có prefix
                                if (!string.IsNullOrEmpty(prefix) && fileNameNew.StartsWith("bs"))
                                {
                                    // The copy is written only for new names starting with 'bs'.
                                    // Every occurrence of s in the full old path gets the prefix
                                    // appended, so the copy sits beside the original and holds the
                                    // data as loaded, before any version change.
                                    string pathFileNewCqt = pathFileOld.Replace(s, s + prefix);
                                    using (XmlTextWriter tw = new XmlTextWriter(pathFileNewCqt, System.Text.Encoding.UTF8))
                                    {
                                        tw.Formatting = Formatting.Indented;
                                        xmlConvertData.Save(tw);
                                    }
                                }

                                //BackUp data
                                if (!System.IO.File.Exists(pathFileBak))
                                {
                                    // With noRemoveAfterBK the original is copied and stays in
                                    // place. Otherwise it is moved into BK, so only the new file
                                    // remains in the data folder.
                                    if (noRemoveAfterBK)
                                        System.IO.File.Copy(pathFileOld, pathFileBak, true);
                                    else
                                        System.IO.Directory.Move(pathFileOld, pathFileBak);
                                }
                                else
                                {
                                    if (noRemoveAfterBK)
                                        System.IO.File.Copy(pathFileOld, pathFileBak, true);
                                    else
                                    {
                                        // An earlier backup of the same name is deleted first,
                                        // because the move does not overwrite an existing
                                        // destination.
                                        System.IO.File.Delete(pathFileBak);
                                        System.IO.Directory.Move(pathFileOld, pathFileBak);
                                    }
                                }

                                //Cập nhật version và lưu file mới
                                xmlConvertData.DocumentElement.SetAttribute("Version", GeneralFunctions.Chen1KyTuGiuaCacTu(versionApp.ToString()));
                                // The root Version is set after the backup, so the backup keeps
                                // the old value. When fileNameNew equals fileName and the original
                                // was only copied, this write replaces the original in place.
                                using (XmlTextWriter tw = new XmlTextWriter(pathFileNew, System.Text.Encoding.UTF8))
                                {
                                    tw.Formatting = Formatting.Indented;
                                    xmlConvertData.Save(tw);
                                }
                            }
                        }
                        // savedNew records, for this file only, whether a type 5 or 6 pass reached
                        // its save. The type 6 follow-up below depends on it.
                        bool savedNew = false;
                        // Because && binds before ||, singlePathAll blocks only type 5 here. Type
                        // 6 enters even after the flag is set, but then stops before backup and
                        // save at the singlePathAll check at the end of the pass.
                        if ((!singlePathAll) && convertType == "5" || convertType == "6")
                        {
                            fileName = fi.Name;
                            pathFileOld = fi.FullName;
                            singlePath = fileName.Replace(s + "_", "");
                            // This uses the same two-pass split as types 2 and 3: pass 0 for main
                            // files, and pass 1 for KHBS files when both KHBS versions are given.
                            for (int i = 0; i < 2; i++)
                            {
                                // The template path is reset each pass because the KHBS branch
                                // below replaces it with a shared KHBS template.
                                templateXmlNew = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + s + "_" + versionXmlNew + ".xml";

                                string xmlOld = versionXmlOld;
                                string xmlNew = versionXmlNew;
                                if (i == 1 && (string.IsNullOrEmpty(versionXmlKHBSOld) || string.IsNullOrEmpty(versionXmlKHBSNew)))
                                    continue;
                                if (i == 1)
                                {
                                    xmlOld = versionXmlKHBSOld;
                                    xmlNew = versionXmlKHBSNew;
                                }

                                //check từng file convert để convert đúng version
                                if (i == 0 && fi.Name.Contains("KHBS"))
                                {
                                    continue;
                                }
                                if (i == 1 && !fi.Name.Contains("KHBS"))
                                {
                                    continue;
                                }

                                fileNameNew = fileName.Replace("_" + xmlOld + ".xml", "_" + xmlNew + ".xml");
                                pathFileBak = fi.DirectoryName + "\\BK\\" + fileName.Replace("_" + xmlNew + ".xml", "_" + xmlOld + ".xml");

                                //Nếu file Xml đã được convert sẽ không convert tiếp
                                if (!string.IsNullOrEmpty(prefix) && fileNameNew.IndexOf(prefix) >= 0)
                                {
                                    continue;
                                }

                                //Load data file convert
                                XmlDocument xmlConvertData = new XmlDocument();
                                // Unlike types 2 and 3, nothing here checks whether the name
                                // already ends with versionXmlNew. Only the prefix test above and
                                // the Version attribute test below can skip the pass.
                                xmlConvertData.Load(pathFileOld);

                                XmlNodeList sc = xmlConvertData.SelectNodes("/Sections");
                                // This is the same Version test as above. A file whose stored
                                // Version, read without dots, is at least versionApp is left
                                // untouched, with no backup and no save.
                                if (sc.Count > 0 && versionApp > 0)
                                {
                                    string nversion = sc[0].Attributes["Version"].Value;
                                    nversion = nversion.Replace(".", "");
                                    if (Convert.ToInt32(nversion) >= versionApp)
                                        continue;
                                }
                                //Lưu bản sao có prefix
                                if (!string.IsNullOrEmpty(prefix) && fileNameNew.StartsWith("bs"))
                                {
                                    string pathFileNewCqt = pathFileOld.Replace(s, s + prefix);
                                    using (XmlTextWriter tw = new XmlTextWriter(pathFileNewCqt, System.Text.Encoding.UTF8))
                                    {
                                        tw.Formatting = Formatting.Indented;
                                        xmlConvertData.Save(tw);
                                    }
                                }

                                //Lấy menu id cho file KHBS
                                string menuKHBS = "";
                                // menuKHBS stays empty for main files. For KHBS files it is looked
                                // up from the form code s and then searched for in the
                                // comma-separated list string below.
                                if (fi.Name.Contains("KHBS"))
                                    menuKHBS = TimMenuIdTuDatafile(s);
                                // The template merge runs for every main file. A KHBS file is
                                // merged only when it is a KHBS_01_1 file or its menu id is found
                                // in the list. Any other KHBS file skips straight to backup and
                                // save, getting only a new name and Version.
                                if (!(i == 1 && fi.Name.Contains("KHBS") && fi.Name.IndexOf("KHBS_01_1") < 0 && !"D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,R5,Y6,Z8,Z5,Z8".Contains(menuKHBS)))
                                {
                                    // The old sections are captured before any insert, and their
                                    // count decides below whether a section is missing.
                                    // countChangeData counts every change made to this file,
                                    // across all sections.
                                    XmlNodeList elemListOld = xmlConvertData.SelectNodes("/Sections/Section");
                                    int countChangeData = 0;

                                    XmlDocument xmlTemplateNew = new XmlDocument();
                                    if (fi.Name.Contains("KHBS"))
                                    {
                                        // KHBS files take a shared KHBS template instead of the
                                        // form template: the DIA_BAN one for listed menu ids, and
                                        // the KHBS_01_1 one for those files.
                                        if ("D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,R5,Y6,Z8,Z5,Z8".Contains(menuKHBS) && !fi.Name.Contains("KHBS_01_1"))
                                        {
                                            templateXmlNew = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\KHBS_01_TT80_DIA_BAN_" + versionXmlNew + ".xml";
                                        }
                                        else if (fi.Name.Contains("KHBS_01_1"))
                                        {
                                            templateXmlNew = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\KHBS_01_1_TT80_" + versionXmlNew + ".xml";
                                        }
                                        else
                                            templateXmlNew = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\KHBS_01_TT80_" + versionXmlNew + ".xml";
                                    }

                                    // Without the template file the pass ends here, before backup
                                    // and save, so the data file is left as it was.
                                    if (!File.Exists(templateXmlNew))
                                        continue;

                                    //Load template Xml convert
                                    xmlTemplateNew.Load(templateXmlNew);
                                    // Template sections are read in document order, and the loops
                                    // below pair them with old sections by position or by table
                                    // name.
                                    XmlNodeList elemListNew = xmlTemplateNew.SelectNodes("/Sections/Section");

                                    for (int j = 0; j < elemListNew.Count; j++)
                                    {
                                        // The section is inserted under the root Sections element,
                                        // so an insert position at or past the old section count
                                        // appends it at the end.
                                        if (j == insertSection && elemListNew.Count != elemListOld.Count)
                                        {
                                            // The template section is imported into the data
                                            // document, since a node owned by one XmlDocument
                                            // cannot be inserted into another.
                                            XmlNode cloneSection = xmlConvertData.ImportNode(elemListNew[j].Clone(), true);

                                            int n = 0;
                                            int insertRowDynamic = 0;
                                            // A dynamic section's row positions are shifted by the
                                            // rows that earlier dynamic sections in the old data
                                            // hold beyond their first RowData, one per extra row.
                                            if (cloneSection.Attributes["Dynamic"] != null && cloneSection.Attributes["Dynamic"].Value == "1")
                                            {
                                                // Only old sections up to position insertSection are
                                                // counted, because the loop breaks once n reaches
                                                // it. With insertSection 2, the first two old
                                                // sections are read; if the second is dynamic with 4
                                                // RowData rows, insertRowDynamic becomes 3. With
                                                // insertSection 0, the first section is still read
                                                // before the break.
                                                foreach (XmlNode elemOld in elemListOld)
                                                {
                                                    n++;
                                                    if (elemOld.Attributes["Dynamic"] != null && elemOld.Attributes["Dynamic"].Value == "1")
                                                    {
                                                        XmlNodeList rows = elemOld.SelectNodes("RowData");
                                                        insertRowDynamic = insertRowDynamic + rows.Count - 1;
                                                    }
                                                    if (n >= insertSection) break;
                                                }
                                                XmlNode locationNew = cloneSection.SelectSingleNode("Location");
                                                string tableTemplateRowStart = locationNew.SelectSingleNode("TableTemplateRowStart").InnerText;
                                                string tableReportRowStart = locationNew.SelectSingleNode("TableReportRowStart").InnerText;
                                                string dataLocationTemplateRowStart = locationNew.SelectSingleNode("DataLocationTemplateRowStart").InnerText;
                                                string dataLocationReportRowStart = locationNew.SelectSingleNode("DataLocationReportRowStart").InnerText;
                                                // All four start rows move by the same amount: with
                                                // insertRowDynamic 3, a TableTemplateRowStart of 20
                                                // becomes 23. Each of these four elements must exist
                                                // under Location with an integer value, or the run
                                                // ends in the catch.
                                                locationNew.SelectSingleNode("TableTemplateRowStart").InnerText = Convert.ToString(Convert.ToInt32(tableTemplateRowStart) + insertRowDynamic);
                                                locationNew.SelectSingleNode("TableReportRowStart").InnerText = Convert.ToString(Convert.ToInt32(tableReportRowStart) + insertRowDynamic);
                                                locationNew.SelectSingleNode("DataLocationTemplateRowStart").InnerText = Convert.ToString(Convert.ToInt32(dataLocationTemplateRowStart) + insertRowDynamic);
                                                locationNew.SelectSingleNode("DataLocationReportRowStart").InnerText = Convert.ToString(Convert.ToInt32(dataLocationReportRowStart) + insertRowDynamic);

                                            }

                                            //Insert cloneSection tại vị trí insertSection
                                            xmlConvertData.DocumentElement.InsertBefore(cloneSection, xmlConvertData.DocumentElement.ChildNodes[insertSection]);
                                            countChangeData++;
                                        }
                                    }

                                    // The list is queried again so that it includes the inserted
                                    // section and its positions line up with the template's.
                                    elemListOld = xmlConvertData.SelectNodes("/Sections/Section");

                                    // cos walks the old sections in template order. It advances
                                    // once per static section and once per matched dynamic
                                    // section, and serves as their index into elemListOld.
                                    int cos = 0;
                                    #region convert
                                    for (int j = 0; j < elemListNew.Count; j++)
                                    {
                                        // A static section is paired with the old section at the
                                        // same running position, not by name. A template section
                                        // with no Dynamic attribute falls to the other branch,
                                        // where its empty table name matches nothing and cos does
                                        // not move.
                                        if (elemListNew[j].Attributes["Dynamic"] != null && elemListNew[j].Attributes["Dynamic"].Value == "0")
                                        {
                                            // XmlNodeList returns null for a position past its
                                            // end, so elemOld is null when the old data has fewer
                                            // sections than this position. That case is handled
                                            // below.
                                            XmlNode elemOld = elemListOld[cos];
                                            for (int z = 0; z < elemListNew[j].ChildNodes.Count; z++)
                                            {
                                                int k = 0;
                                                // k is the position of the current template cell in
                                                // its group. It is used to place a missing cell at
                                                // the same position in the old group.
                                                foreach (XmlNode newNodeChild in elemListNew[j].ChildNodes[z].ChildNodes)
                                                {
                                                    #region Convert Location Header
                                                    // Each template cell must carry a Path attribute, or
                                                    // reading it throws. Cells with an empty Path are
                                                    // not merged.
                                                    string pathNewNodeChild = newNodeChild.Attributes["Path"].Value;
                                                    if (string.IsNullOrEmpty(pathNewNodeChild))
                                                    {
                                                        continue;
                                                    }
                                                    foreach (XmlAttribute newAttribute in newNodeChild.Attributes)
                                                    {
                                                        string attrNew = newNodeChild.Attributes[newAttribute.Name] == null ? "" : newNodeChild.Attributes[newAttribute.Name].Value;
                                                        // The Value attribute and any attribute whose value
                                                        // equals the Path, the Path itself included, are
                                                        // never copied, so data values in the old file are
                                                        // kept.
                                                        if (string.IsNullOrEmpty(attrNew) || newAttribute.Name == "Value" || pathNewNodeChild == attrNew)
                                                        {
                                                            continue;
                                                        }
                                                        // When the old section is missing, one log entry is
                                                        // written and singlePathAll is set. Later cells, and
                                                        // later files of this form code, then only break out
                                                        // here, and the file is not saved.
                                                        if (elemOld == null)
                                                        {
                                                            if (singlePathAll)
                                                            {
                                                                break;
                                                            }
                                                            // xmlData thiếu DynamicTable báo lỗi log
                                                            HTKKFile.Log(string.Concat(new object[] { "Lỗi convert dataFileName", dataFileName, "fileName", fileName, "elemListNew", elemListNew.Count, "elemListOld", elemListOld.Count, "versionXmlOld", versionXmlOld, "versionXmlNew", versionXmlNew, "convertType", convertType, "insertSection", insertSection, "restart", restart, "versionXmlKHBSOld", versionXmlKHBSOld, "versionXmlKHBSNew", versionXmlKHBSNew, "versionApp", versionApp, "pathNew", pathNewNodeChild }));
                                                            singlePathAll = true;
                                                            break;
                                                        }
                                                        // nodeOld is the old cell with the same Path in the
                                                        // same child group z. attrOld is any old cell whose
                                                        // CellID equals the attribute's new value. Both
                                                        // lookups assume the old section keeps the
                                                        // template's child group order.
                                                        XmlNode nodeOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["Path"] != null && q.Attributes["Path"].Value == pathNewNodeChild);
                                                        XmlNode attrOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == attrNew);
                                                        if (nodeOld == null)
                                                        {
                                                            // The clone goes after the old cell at position k-1.
                                                            // For k 0, ChildNodes[-1] is null and InsertAfter
                                                            // puts the clone first. The later attributes of this
                                                            // template cell then find the clone by Path, so it
                                                            // is inserted only once.
                                                            XmlNode cloneNode = xmlConvertData.ImportNode(newNodeChild.Clone(), true);
                                                            //Insert tại đây
                                                            elemOld.ChildNodes[z].InsertAfter(cloneNode, elemOld.ChildNodes[z].ChildNodes[k - 1]);
                                                            countChangeData++;
                                                        }
                                                        else if (attrOld == null && nodeOld.Attributes[newAttribute.Name] != null)
                                                        {
                                                            // An attribute is overwritten only when no old cell
                                                            // already has the new value as its CellID and the
                                                            // old cell has that attribute. For example, if the
                                                            // template's CellID2 'C9' is already some old cell's
                                                            // CellID, the old CellID2 is kept. Attributes
                                                            // missing on the old cell are not added.
                                                            nodeOld.Attributes[newAttribute.Name].Value = newNodeChild.Attributes[newAttribute.Name].Value;
                                                            countChangeData++;
                                                        }
                                                    }
                                                    #endregion
                                                    k++;
                                                }
                                            }
                                            // cos advances only after the whole static section is
                                            // merged, so each static section consumes exactly one
                                            // old position.
                                            cos++;
                                        }
                                        else
                                        {
                                            // A dynamic section is matched by TableName, and only
                                            // when its Dynamic is '1' and TableName is present.
                                            // Otherwise the name stays empty and no old section
                                            // matches.
                                            string tableNameNew = elemListNew[j].Attributes["Dynamic"] != null && elemListNew[j].Attributes["Dynamic"].Value == "1" && elemListNew[j].Attributes["TableName"] != null ? elemListNew[j].Attributes["TableName"].Value : "";
                                            foreach (XmlNode elemOld in elemListOld)
                                            {
                                                string tableNameOld = elemOld.Attributes["Dynamic"] != null && elemOld.Attributes["Dynamic"].Value == "1" && elemOld.Attributes["TableName"] != null ? elemOld.Attributes["TableName"].Value : "";
                                                // The loop does not stop at the first match, so
                                                // every old dynamic section with this TableName is
                                                // merged against the same template section, each one
                                                // advancing cos.
                                                if (!string.IsNullOrEmpty(tableNameNew) && tableNameNew == tableNameOld)
                                                {
                                                    // cos is advanced before the special cases below
                                                    // read elemListOld[cos - 1], [cos - 2] and [cos -
                                                    // 3], so those count back from the already advanced
                                                    // value.
                                                    cos++;
                                                    //List vị trí thay đổi dữ liệu
                                                    List<int> viTriThayDoi = new List<int>();
                                                    for (int z = 0; z < elemListNew[j].ChildNodes.Count; z++)
                                                    {
                                                        XmlNode child = elemListNew[j].ChildNodes[z];
                                                        if (child != null && child.Name == "Location")
                                                        {
                                                            for (int o = 0; o < child.ChildNodes.Count; o++)
                                                            {
                                                                XmlNode newNodeChild = child.ChildNodes[o];
                                                                // Location entries are paired by position, so the
                                                                // old and template Location must list their elements
                                                                // in the same order.
                                                                XmlNode nodeOld = elemOld.ChildNodes[z].ChildNodes[o];

                                                                //Đổi TableTemplateRowStart, TableTemplateRowEnd, DataLocationTemplateRowStart, DataLocationTemplateRowEnd
                                                                if ((nodeOld != null && newNodeChild != null && nodeOld.InnerText == "-1" && newNodeChild.InnerText != nodeOld.InnerText)
                                                                    || (nodeOld != null && nodeOld.InnerText == "0" && newNodeChild.InnerText != nodeOld.InnerText))
                                                                {
                                                                    // An old value of '-1' or '0' is replaced by any
                                                                    // different template value; for example, an old
                                                                    // TableTemplateRowStart of '-1' with template '15'
                                                                    // becomes '15'. Other old values are kept as already
                                                                    // placed.
                                                                    nodeOld.InnerText = newNodeChild.InnerText;
                                                                }
                                                            }

                                                            //version 283
                                                            //01-1_TBVMT_TT80
                                                            if (fi.Name.IndexOf("01_1_TBVMT_TT80") >= 0)
                                                            {
                                                                // For 01_1_TBVMT_TT80 files, table 01_1_TBVMT_4 gets
                                                                // its row positions recomputed from earlier
                                                                // sections. This happens only when the first cell
                                                                // CellID of section cos - 2 contains the text of
                                                                // this Location's first element.
                                                                if (elemOld.ChildNodes[z].ParentNode.Attributes["TableName"] != null && elemOld.ChildNodes[z].ParentNode.Attributes["TableName"].Value == "01_1_TBVMT_4")
                                                                {
                                                                    if (elemOld.ChildNodes[z].ChildNodes[0].Name == "TableTemplateRowStart" && elemOld.ChildNodes[z].ChildNodes[2].Name == "DataLocationTemplateRowStart"
                                                                        && (elemListOld[cos - 2].ChildNodes[0].ChildNodes[0].Attributes["CellID"] != null && elemListOld[cos - 2].ChildNodes[0].ChildNodes[0].Attributes["CellID"].Value.IndexOf(elemOld.ChildNodes[z].ChildNodes[0].InnerText) >= 0))
                                                                    {
                                                                        // r1 and r2 are the first two Location values of
                                                                        // section cos - 3, and x1 is that section's child
                                                                        // count minus 4.
                                                                        int r1 = Convert.ToInt32(elemListOld[cos - 3].ChildNodes[z].ChildNodes[0].InnerText);
                                                                        int r2 = Convert.ToInt32(elemListOld[cos - 3].ChildNodes[z].ChildNodes[1].InnerText);
                                                                        int x1 = Convert.ToInt32(elemListOld[cos - 3].ChildNodes.Count - 4);
                                                                        // With r1 20, r2 22 and a six-child section (x1 2),
                                                                        // the result is CellID 'AL_29', first Location value
                                                                        // 30, third 32, CellID2 'AL_32', second 33 and
                                                                        // fourth 35. CellID2 must already exist on that
                                                                        // cell, or the run ends in the catch.
                                                                        elemListOld[cos - 2].ChildNodes[0].ChildNodes[0].Attributes["CellID"].Value = "AL_" + (r1 + x1 + 7);
                                                                        elemOld.ChildNodes[z].ChildNodes[0].InnerText = (r1 + x1 + 8).ToString();
                                                                        elemOld.ChildNodes[z].ChildNodes[2].InnerText = (r1 + x1 + 10).ToString();
                                                                        elemListOld[cos - 2].ChildNodes[0].ChildNodes[0].Attributes["CellID2"].Value = "AL_" + (r2 + x1 + 8);
                                                                        elemOld.ChildNodes[z].ChildNodes[1].InnerText = (r2 + x1 + 9).ToString();
                                                                        elemOld.ChildNodes[z].ChildNodes[3].InnerText = (r2 + x1 + 11).ToString();
                                                                        countChangeData++;
                                                                    }
                                                                }
                                                            }
                                                            //01_2_TBVMT_TT80
                                                            if (fi.Name.IndexOf("01_2_TBVMT_TT80") >= 0)
                                                            {
                                                                // For 01_2_TBVMT_TT80 files, table 01_2_TBVMT_3 is
                                                                // recomputed the same way, using sections cos - 1
                                                                // and cos - 2 and the AF column prefix.
                                                                if (elemOld.ChildNodes[z].ParentNode.Attributes["TableName"] != null && elemOld.ChildNodes[z].ParentNode.Attributes["TableName"].Value == "01_2_TBVMT_3")
                                                                {
                                                                    // Because && binds before ||, the rewrite also runs
                                                                    // whenever the third Location value is exactly one
                                                                    // more than the first, for example 12 and 13,
                                                                    // whatever the element names and CellID.
                                                                    if (elemOld.ChildNodes[z].ChildNodes[0].Name == "TableTemplateRowStart" && elemOld.ChildNodes[z].ChildNodes[2].Name == "DataLocationTemplateRowStart"
                                                                        && (elemListOld[cos - 1].ChildNodes[0].Attributes["CellID"] != null && elemListOld[cos - 1].ChildNodes[0].ChildNodes[0].Attributes["CellID"].Value.IndexOf(elemOld.ChildNodes[z].ChildNodes[0].InnerText) >= 0)
                                                                        || (Convert.ToInt32(elemOld.ChildNodes[z].ChildNodes[0].InnerText) + 1) == Convert.ToInt32(elemOld.ChildNodes[z].ChildNodes[2].InnerText))
                                                                    {
                                                                        // With r1 10, r2 12 and x1 1, the result is CellID
                                                                        // 'AF_16', first Location value 17, third 19,
                                                                        // CellID2 'AF_25', second 26 and fourth 28.
                                                                        int r1 = Convert.ToInt32(elemListOld[cos - 2].ChildNodes[z].ChildNodes[0].InnerText);
                                                                        int r2 = Convert.ToInt32(elemListOld[cos - 2].ChildNodes[z].ChildNodes[1].InnerText);
                                                                        int x1 = Convert.ToInt32(elemListOld[cos - 2].ChildNodes.Count - 4);
                                                                        elemListOld[cos - 1].ChildNodes[0].ChildNodes[0].Attributes["CellID"].Value = "AF_" + (r1 + x1 + 5);
                                                                        elemOld.ChildNodes[z].ChildNodes[0].InnerText = (r1 + x1 + 6).ToString();
                                                                        elemOld.ChildNodes[z].ChildNodes[2].InnerText = (r1 + x1 + 8).ToString();
                                                                        elemListOld[cos - 1].ChildNodes[0].ChildNodes[0].Attributes["CellID2"].Value = "AF_" + (r2 + x1 + 12);
                                                                        elemOld.ChildNodes[z].ChildNodes[1].InnerText = (r2 + x1 + 13).ToString();
                                                                        elemOld.ChildNodes[z].ChildNodes[3].InnerText = (r2 + x1 + 15).ToString();
                                                                        countChangeData++;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        #region Convert Location Header
                                                        if (child != null && child.Name == "Header")
                                                        {
                                                            // Bỏ qua với 01_2_TBVMT_TT80
                                                            if (fi.Name.IndexOf("01_2_TBVMT_TT80") >= 0)
                                                            {
                                                                // This continue moves on to the next child group z,
                                                                // so 01_2_TBVMT_TT80 headers stay exactly as in the
                                                                // old file.
                                                                continue;
                                                            }

                                                            for (int m = 0; m < child.ChildNodes.Count; m++)
                                                            {
                                                                XmlNode newNodeChild = child.ChildNodes[m];
                                                                // Each header cell must have CellID and Path
                                                                // attributes, or reading them throws.
                                                                string cellIdNew = newNodeChild.Attributes["CellID"].Value;
                                                                string pathNew = newNodeChild.Attributes["Path"].Value;
                                                                foreach (XmlAttribute newAttribute in newNodeChild.Attributes)
                                                                {
                                                                    string attrNew = newNodeChild.Attributes[newAttribute.Name] == null ? "" : newNodeChild.Attributes[newAttribute.Name].Value;
                                                                    // Attributes whose name contains 'Value' are not
                                                                    // copied, nor are empty ones. Neither is any
                                                                    // attribute whose value equals the cell's own
                                                                    // CellID, the CellID itself included.
                                                                    if (string.IsNullOrEmpty(attrNew) || newAttribute.Name.IndexOf("Value") >= 0 || attrNew == cellIdNew)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    // A header cell is matched first by CellID. attrOld
                                                                    // again marks a new value that is already some old
                                                                    // cell's CellID.
                                                                    XmlNode nodeCellIdOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == cellIdNew);
                                                                    XmlNode attrOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == attrNew);
                                                                    int nOffset = 0;
                                                                    // If no old cell has the CellID, the old cell with
                                                                    // the same Path is used instead. TinhOffset then
                                                                    // gives nOffset from the template cell and that old
                                                                    // cell.
                                                                    if (nodeCellIdOld == null)
                                                                    {
                                                                        XmlNode nodePathOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["Path"] != null && q.Attributes["Path"].Value == pathNew);
                                                                        nodeCellIdOld = nodePathOld;
                                                                        if (nodePathOld != null && newNodeChild != null)
                                                                        {
                                                                            nOffset = TinhOffset(newNodeChild, nodePathOld);
                                                                        }
                                                                    }
                                                                    if (attrOld == null && nOffset != 0)
                                                                    {
                                                                        // A nonzero offset is applied to the new value, and
                                                                        // the result is searched as a CellID again. If an
                                                                        // old cell has it, the old attribute is kept rather
                                                                        // than overwritten.
                                                                        string attrNewOffset = SetOffsetForCellIdOld(attrNew, newAttribute.Name, nOffset);
                                                                        attrOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == attrNewOffset);
                                                                    }
                                                                    if (nodeCellIdOld == null)
                                                                    {
                                                                        // Only when neither CellID nor Path finds an old
                                                                        // cell is the template cell inserted: after old
                                                                        // position m-1, or first when m is 0.
                                                                        XmlNode cloneNode = xmlConvertData.ImportNode(newNodeChild.Clone(), true);
                                                                        //Insert tại đây
                                                                        elemOld.ChildNodes[z].InsertAfter(cloneNode, elemOld.ChildNodes[z].ChildNodes[m - 1]);
                                                                        countChangeData++;
                                                                    }
                                                                    else if (attrOld == null && nodeCellIdOld.Attributes[newAttribute.Name] != null)
                                                                    {
                                                                        // As with static cells, the old attribute is
                                                                        // overwritten only when it exists and no old cell
                                                                        // already carries the new value as CellID.
                                                                        nodeCellIdOld.Attributes[newAttribute.Name].Value = newNodeChild.Attributes[newAttribute.Name].Value;
                                                                        countChangeData++;
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        #endregion

                                                        #region Convert Location RowInfo
                                                        if (child != null && child.Name == "RowInfo")
                                                        {
                                                            // GetViTriThayDoi receives the old section while its
                                                            // RowInfo is still unchanged, so this call must come
                                                            // before the next line replaces it.
                                                            viTriThayDoi = GetViTriThayDoi(elemListNew[j], elemOld);
                                                            // The old RowInfo is replaced whole by the
                                                            // template's, not merged cell by cell.
                                                            elemOld.ChildNodes[z].InnerXml = elemListNew[j].ChildNodes[z].InnerXml;
                                                            countChangeData++;
                                                        }
                                                        #endregion

                                                        #region Convert Location Footer
                                                        // Footer cells are merged with the same CellID, Path
                                                        // and offset rules as header cells, and
                                                        // 01_2_TBVMT_TT80 footers are skipped the same way.
                                                        if (child != null && child.Name == "Footer")
                                                        {
                                                            // Bỏ qua với 01_2_TBVMT_TT80
                                                            if (fi.Name.IndexOf("01_2_TBVMT_TT80") >= 0)
                                                            {
                                                                continue;
                                                            }

                                                            for (int m = 0; m < child.ChildNodes.Count; m++)
                                                            {
                                                                XmlNode newNodeChild = child.ChildNodes[m];
                                                                string cellIdNew = newNodeChild.Attributes["CellID"].Value;
                                                                string pathNew = newNodeChild.Attributes["Path"].Value;
                                                                foreach (XmlAttribute newAttribute in newNodeChild.Attributes)
                                                                {
                                                                    string attrNew = newNodeChild.Attributes[newAttribute.Name] == null ? "" : newNodeChild.Attributes[newAttribute.Name].Value;
                                                                    if (string.IsNullOrEmpty(attrNew) || newAttribute.Name.IndexOf("Value") >= 0 || attrNew == cellIdNew)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    XmlNode nodeCellIdOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == cellIdNew);
                                                                    XmlNode attrOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == attrNew);
                                                                    int nOffset = 0;
                                                                    if (nodeCellIdOld == null)
                                                                    {
                                                                        XmlNode nodePathOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["Path"] != null && q.Attributes["Path"].Value == pathNew);
                                                                        nodeCellIdOld = nodePathOld;
                                                                        if (nodePathOld != null && newNodeChild != null)
                                                                        {
                                                                            nOffset = TinhOffset(newNodeChild, nodePathOld);
                                                                        }
                                                                    }
                                                                    if (attrOld == null && nOffset != 0)
                                                                    {
                                                                        string attrNewOffset = SetOffsetForCellIdOld(attrNew, newAttribute.Name, nOffset);
                                                                        attrOld = elemOld.ChildNodes[z].ChildNodes.Cast<XmlNode>().FirstOrDefault(q => q.Attributes["CellID"] != null && q.Attributes["CellID"].Value == attrNewOffset);
                                                                    }
                                                                    if (nodeCellIdOld == null)
                                                                    {
                                                                        XmlNode cloneNode = xmlConvertData.ImportNode(newNodeChild.Clone(), true);
                                                                        //Insert tại đây
                                                                        elemOld.ChildNodes[z].InsertAfter(cloneNode, elemOld.ChildNodes[z].ChildNodes[m - 1]);
                                                                        countChangeData++;
                                                                    }
                                                                    else if (attrOld == null && nodeCellIdOld.Attributes[newAttribute.Name] != null)
                                                                    {
                                                                        nodeCellIdOld.Attributes[newAttribute.Name].Value = newNodeChild.Attributes[newAttribute.Name].Value;
                                                                        countChangeData++;
                                                                    }
                                                                }

                                                            }
                                                        }
                                                        #endregion
                                                    }
                                                    // countChangeData is not reset per section, so once
                                                    // any change has been made in this file, every later
                                                    // matched dynamic section also goes through
                                                    // InsertRowsValue. viTriThayDoi stays empty unless
                                                    // this section had a RowInfo group.
                                                    if (countChangeData > 0)
                                                    {
                                                        //version 283
                                                        if ((fi.Name.IndexOf("01_6_GTGT_DVVT_TT80") >= 0 && versionXmlNew == "283")
                                                            || (fi.Name.IndexOf("01_6_GTGT_CSSX_TT80") >= 0 && versionXmlNew == "283"))
                                                        {
                                                            // For the two 01_6_GTGT TT80 forms converted to 283,
                                                            // this continue moves to the next old section, so
                                                            // their rows are not inserted here.
                                                            continue;
                                                        }

                                                        // InsertRowsValue receives the template section, the
                                                        // merged old section and the positions taken before
                                                        // RowInfo was replaced.
                                                        InsertRowsValue(elemListNew[j], elemOld, viTriThayDoi);
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    #endregion

                                    // FixRowStatic runs after all sections are merged and receives
                                    // the document by ref, so it may replace xmlConvertData before
                                    // the save.
                                    FixRowStatic(xmlTemplateNew, ref xmlConvertData);
                                }
                                // A missing old section stops this file here, with no backup and
                                // no save, so the original stays as it was under its old name.
                                if (singlePathAll)
                                {
                                    break;
                                }
                                //BackUp data
                                if (!System.IO.File.Exists(pathFileBak))
                                {
                                    // Backup follows the same copy-or-move rule as for types 2 and
                                    // 3. It comes after the merge, so only the in-memory document
                                    // carries the changes.
                                    if (noRemoveAfterBK)
                                        System.IO.File.Copy(pathFileOld, pathFileBak, true);
                                    else
                                        System.IO.Directory.Move(pathFileOld, pathFileBak);
                                }
                                else
                                {

                                    if (noRemoveAfterBK)
                                        System.IO.File.Copy(pathFileOld, pathFileBak, true);
                                    else
                                    {
                                        System.IO.File.Delete(pathFileBak);
                                        System.IO.Directory.Move(pathFileOld, pathFileBak);
                                    }
                                }

                                //Cập nhật version và lưu file mới
                                xmlConvertData.DocumentElement.SetAttribute("Version", GeneralFunctions.Chen1KyTuGiuaCacTu(versionApp.ToString()));
                                // The new file is written under fileNameNew in the taxpayer
                                // folder, with the root Version restamped from versionApp.
                                pathFileNew = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileNameNew;
                                using (XmlTextWriter tw = new XmlTextWriter(pathFileNew, System.Text.Encoding.UTF8))
                                {
                                    tw.Formatting = Formatting.Indented;
                                    xmlConvertData.Save(tw);
                                }
                                // Only a completed save sets this, so the type 6 step never works
                                // on a file that was skipped or stopped.
                                savedNew = true;
                            }
                        }
                        // Type 6 reopens the file just saved. It runs only when a pass above
                        // saved this file, so fileNameNew names that file.
                        if ((!singlePathAll) && convertType == "6" && savedNew)
                        {
                            fileName = fi.Name;
                            // The file is read back from disk, so the remapping sees the document
                            // exactly as saved, Version included.
                            pathFileNew = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileNameNew;

                            // tim kiem ten dia ban trong Catalogue_Dia_Ban
                            // nếu tên mã tỉnh hoặc huyện ko giống Catalogue thì thay thế bằng mã code đúng
                            bool needChange = false;
                            XmlDocument XDoc = new XmlDocument();
                            XDoc.Load(pathFileNew);

                            // Province entries are remapped first with the province map and
                            // dicTinhTPMoi, in static and then dynamic sections. Commune entries
                            // follow with their own map and _diaBanXa. Each step may set
                            // needChange.
                            List<MapDiaBan> mapDiaBanTinh = getMapDiaBan("Catalogue_Dia_Ban_Tinh_Map.xml");
                            XDoc = ThayDoiMaTenDiaBanTinhStatic(XDoc, mapDiaBanTinh, HTKKWinDictionaryDiaDanh.dicTinhTPMoi, "100", ref needChange);
                            XDoc = ThayDoiMaTenDiaBanTinhDinamic(XDoc, mapDiaBanTinh, HTKKWinDictionaryDiaDanh.dicTinhTPMoi, "100", ref needChange);
                            List<MapDiaBan> mapDiaBanXa = getMapDiaBan("Catalogue_Dia_Ban_Xa_Map.xml");
                            XDoc = ThayDoiMaTenDiaBanXaStatic(XDoc, mapDiaBanXa, HTKKWinDictionaryDiaDanh._diaBanXa, "101", ref needChange);
                            XDoc = ThayDoiMaTenDiaBanXaDinamic(XDoc, mapDiaBanXa, HTKKWinDictionaryDiaDanh._diaBanXa, "101", ref needChange);
                            // Xóa huyện
                            XDoc = XoaHuyenDinamic(XDoc, "6", ref needChange);
                            // District entries and tax office names are handled next, with the
                            // given codes passed through unchanged; these steps also only report
                            // changes through needChange.
                            XDoc = XoaHuyenStatic(XDoc, "6", ref needChange);
                            // Đổi tên cơ quan thuế
                            ThayDoiTenCqtDinamic(XDoc, "8", ref needChange);
                            ThayDoiTenCqtDinamic(XDoc, "9", ref needChange);
                            ThayDoiTenCqtStatic(XDoc, "8", ref needChange);
                            ThayDoiTenCqtStatic(XDoc, "9", ref needChange);

                            // >>> Update DDANH
                            if (needChange)
                            {
                                // The file is rewritten only when some step reported a change;
                                // otherwise it stays exactly as saved by the merge.
                                using (XmlTextWriter tw = new XmlTextWriter(pathFileNew, System.Text.Encoding.UTF8))
                                {
                                    tw.Formatting = Formatting.Indented;
                                    XDoc.Save(tw);
                                }
                            }

                            // rename file
                            string rP = renameFileDiaBan(mapDiaBanTinh, pathFileNew);
                            // renameFileDiaBan returns the path the file should have under the
                            // province map, and the file is moved only when that path differs.
                            // File.Move throws if a file already has that path, which ends the run
                            // through the catch.
                            if (!Equals(pathFileNew, rP))
                                System.IO.File.Move(pathFileNew, rP);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception stops the whole run: later files and form codes are not processed,
                // and files already converted stay converted. A file whose original was moved to
                // BK but whose save did not finish exists only in BK.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                HTKKFile.LogRun(MethodInfo.GetCurrentMethod().Name, "Loi conver TK: " + pathFileOld);
            }
        }
    }
    #endregion
}
