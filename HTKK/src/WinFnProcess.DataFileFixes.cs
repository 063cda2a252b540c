/*
 * Repairs and migrates the application's saved XML declaration data files in place. Each routine
 * finds its files, either through GetAllPathDatafile or by scanning the DATAFILES folder for the
 * current tax code. It loads each file with external resolution turned off, edits cells, locations
 * or row data, and writes the result back as indented UTF-8. Most routines first move or copy the
 * untouched file into a BK subfolder next to it. FixDataLocationTemplateRowStart and
 * FixTangGiamCellTinh only change nodes the caller passes in and leave saving to the caller. Every
 * routine except the menu lookup catches and logs its exceptions instead of throwing.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zip;
using System.Reflection;

namespace HTKK
{
    public partial class WinFnProcess
    {
        #region SUA FILE DATAFILE

        /// <summary>
        /// Sua datafile dau khi theo loai tien
        /// </summary>
        public static void FixFileDauKhiLoaiTien()
        {
            // A single try wraps every code and every file, so the first exception (a missing BK
            // folder, an unreadable version, a failed move) ends the whole run after being logged,
            // and all remaining codes and files are skipped.
            try
            {
                // Holds the '~'-separated list of supplementary form codes whose companion files
                // are converted along with each main file. A code with no branch below keeps the
                // list from the previous code: R6 and X5 reuse the D7 list, and W4 reuses the E9
                // list.
                string xmlFileKhaiBos = string.Empty;
                // Because the string starts and ends with '~', Split yields an empty first and
                // last entry; the check further down skips them.
                var arrMasDeleteFileDauKhi = "~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~".Split('~');
                foreach(var masDeleteFileDauKhi in arrMasDeleteFileDauKhi)
                {
                    if (masDeleteFileDauKhi == "K2") xmlFileKhaiBos = "01_1_TAIN_TT80_DK~KHBS_01_01_TAIN_TT80_DK~KHBS_01_1_01_TAIN_TT80_DK";
                    else if (masDeleteFileDauKhi == "K3") xmlFileKhaiBos = "01_1_TNDN_TT80_DK~KHBS_01_01_TNDN_TT80_DK~KHBS_01_1_01_TNDN_TT80_DK";
                    else if (masDeleteFileDauKhi == "J7") xmlFileKhaiBos = "KHBS_01_01_LNCN_PSC_TT80_DK~KHBS_01_1_01_LNCN_PSC_TT80_DK";
                    else if (masDeleteFileDauKhi == "E6") xmlFileKhaiBos = "02_2_TAIN_TT80_DK~02_1_TAIN_TT80_DK~KHBS_01_02_TAIN_DK_TT80~KHBS_01_1_02_TAIN_DK_TT80";
                    else if (masDeleteFileDauKhi == "E7") xmlFileKhaiBos = "02_1_TNDN_TT80_DK~KHBS_01_02_TNDN_TT80_DK~KHBS_01_1_02_TNDN_TT80_DK";
                    else if (masDeleteFileDauKhi == "D7") xmlFileKhaiBos = "02_1_LNCN_PSC_TT80_DK~KHBS_01_02_LNCN_PSC_TT80_DK~KHBS_01_1_02_LNCN_PSC_TT80_DK";
                    else if (masDeleteFileDauKhi == "R9") xmlFileKhaiBos = "01_1_TK_DK_ND373~KHBS_01_01_TK_DK_ND373~KHBS_01_1_01_TK_DK_ND373";
                    else if (masDeleteFileDauKhi == "E9") xmlFileKhaiBos = "KHBS_01_01_PTHU_DK_TT80~KHBS_01_1_01_PTHU_DK_TT80";

                    #region KHAI BOS
                    // Filters out the two empty entries produced by the leading and trailing '~'
                    // separators.
                    if (masDeleteFileDauKhi != null && !masDeleteFileDauKhi.Equals(""))
                    {
                        string xmlVersion = "";
                        string xmlPath = "";
                        string xmlFormCode = "";
                        // GetInfoInMenu fills the version, form code and path through its ref
                        // parameters. xmlPath is then used both to find the files and as the name
                        // fragment that is replaced when files are renamed below.
                        GetInfoInMenu(masDeleteFileDauKhi, 0, ref xmlVersion, ref xmlFormCode, ref xmlPath);
                        // Only files returned for this code's path and version are visited; each
                        // main file may bring up to three companion files with it.
                        List<FileInfo> lstFile = GetAllPathDatafile(xmlPath, xmlVersion);
                        foreach (FileInfo fileEntry in lstFile)
                        {
                            // Files whose names already carry a VND or USD marker are left alone,
                            // as are supplementary (KHBS) files, which are handled only as
                            // companions of a main file.
                            if (fileEntry.Name.Contains("VND") || fileEntry.Name.Contains("USD"))
                            {
                                continue;
                            }
                            else
                            {
                                // Nếu là khai bổ sung bỏ qua
                                if (fileEntry.Name.Contains("KHBS")) continue;

                                // Kiểm tra file version 
                                XmlDocument xmlDatafile = new XmlDocument();
                                // A null resolver keeps XmlDocument from fetching external DTDs or
                                // entities while parsing the stored file.
                                xmlDatafile.XmlResolver = null;
                                XmlDocument xmlColumn = new XmlDocument();
                                xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                                // The root Sections element carries the dotted Version attribute
                                // used to decide whether the file still needs converting.
                                var collection = xmlDatafile.SelectNodes("/Sections");
                                // R9 files skip the version check entirely, so every R9 file found
                                // is converted regardless of its version.
                                if (masDeleteFileDauKhi != "R9")
                                {
                                    if (collection.Count > 0)
                                    {
                                        var currVersion = collection[0].Attributes["Version"].Value;
                                        // Check version file 5.1 cho tat ca cac file khai BOS

                                        currVersion = currVersion.Replace(".", "");
                                        // The dotted version is read as a whole number with the
                                        // dots removed. For example, "5.1.3" becomes 513 and is
                                        // skipped as already converted, while "4.9.9" becomes 499
                                        // and goes on to be converted.
                                        if (Convert.ToInt32(currVersion) >= 513) continue;
                                    }
                                }

                                // The tax code is read from the main file's ma_DonVi cell. The new
                                // file name inserts it right after every occurrence of the form
                                // code in the full path, for example "ABC..." becomes
                                // "ABC_0123..." for tax code 0123.
                                var mst = HTKKFile.GetValueByAttributes(fileEntry.FullName, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ma_DonVi']");
                                // Save file xml add them mst
                                var fileNameNew = fileEntry.FullName.Replace(xmlPath, xmlPath + "_" + mst);
                                // The BK subfolder must already exist next to the file; this
                                // method does not create it.
                                string filePath = fileEntry.DirectoryName + "\\BK\\" + fileEntry.Name;
                                // The original is moved into BK unless a backup of that name
                                // already exists, in which case it is simply deleted. Either way,
                                // the old name is gone before the renamed copy is written.
                                if (!File.Exists(filePath)) File.Move(fileEntry.FullName, filePath); else File.Delete(fileEntry.FullName);

                                // Stamps the rewritten document with the current application
                                // version, the value the version check above compares against.
                                xmlDatafile.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                                XmlTextWriter xmlWriter = new XmlTextWriter(fileNameNew, System.Text.Encoding.UTF8);
                                using (xmlWriter)
                                {
                                    xmlWriter.Formatting = System.Xml.Formatting.Indented;
                                    xmlDatafile.Save(xmlWriter);
                                }

                                // Fix file DC - khai bổ sung
                                var lstSuffixFile = xmlFileKhaiBos.Split('~');
                                // Each supplementary code yields one companion file, found by
                                // swapping the main form code in the main file's path for that
                                // code.
                                foreach (var item in lstSuffixFile)
                                {
                                    // fileNameDC is the companion's current path, fileNameDCNew
                                    // adds the tax code after the supplementary code, and
                                    // fileNameBK is the companion's bare name used inside BK.
                                    var fileNameDC = fileEntry.FullName.Replace(xmlPath, item);
                                    var fileNameDCNew = fileNameDC.Replace(item, item + "_" + mst);
                                    var fileNameBK = fileEntry.Name.Replace(xmlPath, item);

                                    xmlColumn = new XmlDocument();
                                    xmlColumn.XmlResolver = null;
                                    // Companions that do not exist for this file are skipped
                                    // without error.
                                    if (File.Exists(fileNameDC))
                                    {
                                        xmlColumn.LoadXml(HTKKFile.LoadFile(fileNameDC));
                                        var fileColumnBackup = fileEntry.DirectoryName + "\\BK\\" + fileNameBK;
                                        // Companions follow the same backup rule as the main file:
                                        // moved into BK unless a backup already exists, otherwise
                                        // deleted.
                                        if (!File.Exists(fileColumnBackup)) File.Move(fileNameDC, fileColumnBackup); else File.Delete(fileNameDC);
                                        // The companion is version-stamped and written under its
                                        // new name that includes the tax code.
                                        xmlColumn.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                                        xmlWriter = new XmlTextWriter(fileNameDCNew, System.Text.Encoding.UTF8);
                                        using (xmlWriter)
                                        {
                                            xmlWriter.Formatting = System.Xml.Formatting.Indented;
                                            xmlColumn.Save(xmlWriter);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception exception)
            {
                // The failure is only logged, so callers see no exception and cannot tell how many
                // files were converted before it happened.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Sua path datafile
        /// </summary>
        public static void FixPathStatic(string dataFiles, string versionXml, string pathOld, string pathNew)
        {
            try
            {
                // dataFiles is a '~'-separated list of file codes; each one is looked up with the
                // same versionXml.
                string[] arrFile = dataFiles.Split('~');
                foreach (string masFile in arrFile)
                {
                    List<FileInfo> lstFile = GetAllPathDatafile(masFile, versionXml);
                    foreach (FileInfo fileEntry in lstFile)
                    {
                        XmlDocument xmlDatafile = new XmlDocument();
                        xmlDatafile.XmlResolver = null;
                        xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                        XmlNodeList collection = xmlDatafile.SelectNodes("Sections/Section/Cells/Cell");
                        // Only the first cell whose Path equals pathOld is renamed. Any later
                        // duplicates keep the old path, and files without such a cell are left
                        // completely untouched.
                        XmlNode node = collection.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value == pathOld);
                        if (node == null) continue;

                        node.Attributes["Path"].Value = pathNew;

                        // Backup file & save file
                        string filePath = fileEntry.DirectoryName + "\\BK\\" + fileEntry.Name;
                        // Directory.Move also moves a single file, so the original goes into BK
                        // unless a backup already exists there, in which case it is deleted. The
                        // edited document is then written back under the original name.
                        if (!File.Exists(filePath)) Directory.Move(fileEntry.FullName, filePath); else File.Delete(fileEntry.FullName);

                        XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                        using (xmlWriter)
                        {
                            xmlWriter.Formatting = System.Xml.Formatting.Indented;
                            xmlDatafile.Save(xmlWriter);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Sửa TB chuỗi trong catalg BVMT
        /// </summary>
        public static void ConvertCatalogue_BVMT_CF()
        {
            try
            {
                // Visits the Catalogue_BVMT files of the CF version and rebuilds the cell list of
                // any file that lacks the giatoithieu field.
                List<FileInfo> lstFile = GetAllPathDatafile("Catalogue_BVMT", "CF");
                foreach (FileInfo fileEntry in lstFile)
                {
                    XmlDocument xmlDatafile = new XmlDocument();
                    xmlDatafile.XmlResolver = null;
                    xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));

                    XmlNodeList collection02 = xmlDatafile.SelectNodes("/dmconfig/dmcfs/dmcf/cells/cell");
                    // A catalogue with no cells at all is skipped rather than rebuilt.
                    if (collection02 == null || collection02.Count == 0) continue;

                    XmlNode node520_03 = collection02.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["field"] != null && x.Attributes["field"].Value == "giatoithieu");

                    // A file that already has a giatoithieu cell counts as converted and is left
                    // alone, which keeps repeated runs from rewriting it.
                    if (node520_03 != null) continue;

                    XmlNode xnCells = xmlDatafile.SelectSingleNode("/dmconfig/dmcfs/dmcf/cells");

                    // The replacement cell list is taken from the file with the same name in the
                    // INTERFACE_INI folder.
                    DirectoryInfo folder = new DirectoryInfo(HTKKConfig.INTERFACE_INI);
                    var files = folder.GetFiles(fileEntry.Name);
                    foreach (FileInfo file in files)
                    {
                        XmlDocument tmpDatafile = new XmlDocument();
                        tmpDatafile.XmlResolver = null;
                        tmpDatafile.LoadXml(HTKKFile.LoadFile(file.FullName));

                        XmlNode xn = tmpDatafile.SelectSingleNode("/dmconfig/dmcfs/dmcf/cells");
                        if (xn == null) continue;
                        // Replaces the whole cell list with the template's cells, discarding the
                        // file's current cells. Only the first matching template that has a cells
                        // node is used.
                        xnCells.InnerXml = xn.InnerXml;

                        break;
                    }

                    // The backup and rewrite happen even when no template file was found, in which
                    // case the content written back is unchanged.
                    string filePath = fileEntry.DirectoryName + "\\BK\\" + fileEntry.Name;
                    if (!File.Exists(filePath)) Directory.Move(fileEntry.FullName, filePath); else File.Delete(fileEntry.FullName);

                    XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                    using (xmlWriter)
                    {
                        xmlWriter.Formatting = System.Xml.Formatting.Indented;
                        xmlDatafile.Save(xmlWriter);
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Xóa cell tồn tại nhiều trong datafile (tức là mặc dù mảng rỗng đã xóa đi sẵn nthg vẫn bị lặp)
        /// </summary>
        public static void RemoveCellById(string dataFiles, string versionXml, string cellIds)
        {
            try
            {
                // dataFiles is '~'-separated, while cellIds below is ','-separated.
                string[] arrDatafile = dataFiles.Split('~');
                foreach (string dataFileName in arrDatafile)
                {
                    List<FileInfo> lstFile = GetAllPathDatafile(dataFileName, versionXml);
                    foreach (FileInfo fileEntry in lstFile)
                    {
                        string[] arrCellID = cellIds.Split(',');
                        XmlDocument xmlDatafile = new XmlDocument();
                        xmlDatafile.XmlResolver = null;
                        xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                        XmlNodeList collection = xmlDatafile.SelectNodes("/Sections/Section/Cells/Cell");
                        if (collection == null || collection.Count == 0) continue;

                        var isFix = false;
                        foreach (var cellID in arrCellID)
                        {
                            // Collects every Cell whose CellID equals this id, in document order.
                            var nodeList = collection.Cast<XmlNode>().Where(x => x.Attributes["CellID"] != null && x.Attributes["CellID"].Value == cellID).ToList();
                            if (nodeList != null && nodeList.Count > 1)
                            {
                                // Only the last occurrence is removed, and only when there are at
                                // least two. For example, three copies of the same CellID become
                                // two after one run, so several runs may be needed to reach a
                                // single copy.
                                nodeList[nodeList.Count() - 1].ParentNode.RemoveChild(nodeList[nodeList.Count() - 1]);
                                isFix = true;
                            }
                        }

                        // The file is backed up and rewritten only when at least one duplicate was
                        // removed.
                        if (isFix)
                        {
                            // Backup file & save file
                            string filePath = fileEntry.DirectoryName + "\\BK\\" + fileEntry.Name;
                            if (!File.Exists(filePath)) Directory.Move(fileEntry.FullName, filePath); else File.Delete(fileEntry.FullName);

                            XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                            using (xmlWriter)
                            {
                                xmlWriter.Formatting = System.Xml.Formatting.Indented;
                                xmlDatafile.Save(xmlWriter);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Sửa chỉ số thứ tự
        /// </summary>
        public static void FixStt(string dataFiles, string versionXml, string pathStt, int versionConvert = 0)
        {
            try
            {
                // dataFiles is '~'-separated; every file of each code and version is renumbered.
                string[] arrFile = dataFiles.Split('~');
                foreach (string masFile in arrFile)
                {
                    List<FileInfo> lstFile = GetAllPathDatafile(masFile, versionXml);
                    foreach (FileInfo fileEntry in lstFile)
                    {
                        XmlDocument xmlDatafile = new XmlDocument();
                        xmlDatafile.XmlResolver = null;
                        xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));

                        // Kiểm tra node Sections
                        XmlNodeList collectionSections = xmlDatafile.SelectNodes("/Sections");
                        // When versionConvert is positive, only files whose dotted version, read
                        // without dots, is at most versionConvert are renumbered. For example,
                        // with versionConvert 512, a file at "5.1.3" (513) is skipped and one at
                        // "5.1.2" (512) is processed.
                        if (collectionSections.Count > 0 && versionConvert > 0)
                        {
                            string currVersion = collectionSections[0].Attributes["Version"].Value;
                            currVersion = currVersion.Replace(".", "");
                            if (Convert.ToInt32(currVersion) > versionConvert) continue;
                        }

                        // Lay danh sach RowData
                        XmlNodeList collection = xmlDatafile.SelectNodes("/Sections/Section/RowData");
                        // Files with fewer than two RowData rows are skipped, since a single row
                        // needs no renumbering.
                        if (collection == null || collection.Count < 2) continue;

                        // Every RowData row across all sections is counted in one sequence, so
                        // numbering runs 1, 2, 3 through the whole file rather than restarting for
                        // each section.
                        for (int i = 0; i < collection.Count; i++)
                        {
                            XmlNode rowData = collection[i];
                            // The row text is split into fields at the "###" separator, and its
                            // first field is replaced with the row's 1-based position before the
                            // fields are joined back together.
                            List<string> arrVal = rowData.InnerText.SplitString2("###");
                            arrVal[0] = (i + 1).ToString();
                            rowData.InnerText = arrVal.ListToString("###");
                        }

                        // Unlike the other repairs, this writes every processed file back in place
                        // with no backup and no check for whether anything changed.
                        XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                        using (xmlWriter)
                        {
                            xmlWriter.Formatting = System.Xml.Formatting.Indented;
                            xmlDatafile.Save(xmlWriter);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Sửa phụ lục VTNN
        /// </summary>
        public static void FixPhuLucVTNN(string dataFile, string versionXml)
        {
            /*
             * 1. DataLocationTaiBangKeRowStart = 23
             * 2. DataLocationTemplateRowStart?
             * 3. AC_U_28 => Tên ghép lại => vtnn.ten + "___" + vtnn.ma + "___" + vtnn.ma_dvbh + "___" + vtnn.ten_dvbh
             * 4. BKMaGroupByCol="Q"
            */
            try
            {
                // Converts the VTNN appendix files of the given version to the tax-list layout.
                List<FileInfo> lstFile = GetAllPathDatafile(dataFile, versionXml);
                foreach (FileInfo fileEntry in lstFile)
                {
                    XmlDocument xmlDatafile = new XmlDocument();
                    xmlDatafile.XmlResolver = null;
                    xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                    XmlNodeList collection = xmlDatafile.SelectNodes("/Sections/Section");
                    if (collection == null || collection.Count == 0) continue;

                    // isFix is set only when a section lacked the TaiBangKe attribute. The
                    // location and header edits below are therefore saved only when at least one
                    // section in the file also gained that attribute.
                    var isFix = false;
                    // Declared once per file and not reset for each section, so a section whose
                    // Location does not come before its Header reuses the row start read from an
                    // earlier section.
                    var DataLocationTemplateRowStart = string.Empty;
                    foreach (XmlNode section in collection)
                    {
                        // A section without TaiBangKe gets TaiBangKe="1", which also marks the
                        // file as needing to be saved.
                        if (section.Attributes["TaiBangKe"] == null)
                        {
                            var tmpXmlDatafile = section.OwnerDocument;
                            var attrTaiBangKe = tmpXmlDatafile.CreateAttribute("TaiBangKe");
                            attrTaiBangKe.Value = "1";
                            section.Attributes.Append(attrTaiBangKe);
                            isFix = true;
                        }
                        foreach (XmlNode childSection in section.ChildNodes)
                        {
                            // Update thông tinh Location
                            if (childSection.Name == "Location")
                            {
                                foreach (XmlNode childLocation in childSection.ChildNodes)
                                {
                                    // Every Location's tax-list row start is set to a fixed 23.
                                    if (childLocation.Name == "DataLocationTaiBangKeRowStart") childLocation.InnerText = "23";
                                    // The template row start is remembered for the Header handling
                                    // that comes later in the same child list; this only works
                                    // when Location precedes Header.
                                    if (childLocation.Name == "DataLocationTemplateRowStart") DataLocationTemplateRowStart = childLocation.InnerText;
                                }
                            }

                            // Only a Header with exactly four cells is extended. Once the extra
                            // cell has been appended the Header has five cells, so a later run
                            // does not add a second one.
                            if (childSection.Name == "Header" && childSection.ChildNodes.Count == 4)
                            {
                                var txtVTNN = "";
                                var ct04 = "";
                                var ct05Ten = "";
                                var ct05Ma = "";
                                var ct06 = "";
                                // Reads the four header values by their Path. Every header cell
                                // must carry Path and Value attributes, otherwise the lookup
                                // throws and the whole method stops.
                                foreach (XmlNode childHeader in childSection.ChildNodes)
                                {
                                    // Ghép dữ liệu VTNN
                                    if (childHeader.Attributes["Path"].Value == "ct04") ct04 = childHeader.Attributes["Value"].Value;
                                    if (childHeader.Attributes["Path"].Value == "ct05_ten") ct05Ten = childHeader.Attributes["Value"].Value;
                                    if (childHeader.Attributes["Path"].Value == "ct05_ma") ct05Ma = childHeader.Attributes["Value"].Value;
                                    if (childHeader.Attributes["Path"].Value == "ct06") ct06 = childHeader.Attributes["Value"].Value;
                                }
                                // The combined text is built only when ct04 has a value; otherwise
                                // the new cell gets an empty value.
                                if (!ConvertHelpers.IsNullOrEmpty(ct04, ""))
                                {
                                    // Joins the four values with "___". For example, ct04 "A",
                                    // ct05_ten "B", ct05_ma "C" and ct06 "D" give "A___B___C___D".
                                    txtVTNN = ct04 + "___" + ct05Ten + "___" + ct05Ma + "___" + ct06;
                                }

                                // Thêm dòng Header
                                // AC_U_28 => Tên ghép lại => vtnn.ten + "___" + vtnn.ma + "___" + vtnn.ma_dvbh + "___" + vtnn.ten_dvbh
                                var newChildSection = childSection.ChildNodes[0].CloneNode(false);
                                // Without a template row start the new cell cannot be placed, so
                                // this Header is skipped and processing moves on to the next child
                                // node.
                                if (ConvertHelpers.IsNullOrEmpty(DataLocationTemplateRowStart, "")) continue;
                                // The shallow clone keeps the first header cell's attributes,
                                // which are then overwritten. The CellID points one row above the
                                // template start, for example a start of 20 gives AD_19.
                                newChildSection.Attributes["CellID"].Value = "AD_" + (Convert.ToInt32(DataLocationTemplateRowStart) - 1);
                                newChildSection.Attributes["Path"].Value = "path_AC";
                                newChildSection.Attributes["Value"].Value = txtVTNN;
                                var tmpXmlDatafile = newChildSection.OwnerDocument;
                                var attrBKMaGroupByCol = tmpXmlDatafile.CreateAttribute("BKMaGroupByCol");
                                attrBKMaGroupByCol.Value = "Q";
                                // The new cell also gets BKMaGroupByCol="Q" before being appended
                                // to the Header.
                                newChildSection.Attributes.Append(attrBKMaGroupByCol);
                                childSection.ChildNodes[0].ParentNode.AppendChild(newChildSection);
                            }
                        }
                    }

                    if (isFix)
                    {
                        string filePath = fileEntry.DirectoryName + "\\BK\\" + fileEntry.Name;
                        if (!File.Exists(filePath)) Directory.Move(fileEntry.FullName, filePath); else File.Delete(fileEntry.FullName);

                        XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                        using (xmlWriter)
                        {
                            xmlWriter.Formatting = System.Xml.Formatting.Indented;
                            xmlDatafile.Save(xmlWriter);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Fix khi có thêm cell cho các dữ liệu có nhiều bảng => pathTable, TablePath thay đổi datafile
        /// </summary>
        public static void FixDataLocationTemplateRowStart(XmlNodeList Sections, string tablePath, int khoangCach)
        {
            try
            {
                // Sections is a node list taken from a document the caller owns; the changes below
                // stay in memory until the caller saves that document.
                foreach (XmlNode node in Sections)
                {
                    // Only sections whose TablePath equals tablePath are shifted; all others keep
                    // their row positions.
                    if (node.Attributes["TablePath"] != null && node.Attributes["TablePath"].Value == tablePath)
                    {
                        foreach (XmlNode childSection in node.ChildNodes)
                        {
                            if (childSection.Name == "Location")
                            {
                                foreach (XmlNode childLocation in childSection.ChildNodes)
                                {
                                    // Both template row starts move by khoangCach, for example 15
                                    // becomes 18 with khoangCach 3. A negative khoangCach moves
                                    // them up.
                                    if (childLocation.Name == "DataLocationTemplateRowStart") childLocation.InnerText = (Convert.ToInt32(childLocation.InnerText) + khoangCach).ToString();
                                    if (childLocation.Name == "TableTemplateRowStart") childLocation.InnerText = (Convert.ToInt32(childLocation.InnerText) + khoangCach).ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A non-numeric row start throws here, which stops the loop after earlier sections
                // have already been shifted; the failure is only logged.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// fix khi có thêm cell cho những cell có dạng thêm động: vi du nnt_email_36 => nnt_email_36+5 vv => sua file datafile
        /// </summary>
        public static void FixTangGiamCellTinh(XmlDocument xmlDatafile, int nguong, int khoangCach)
        {
            try
            {
                var attrCellID = "CellID";

                // Lay danh sach cell
                XmlNodeList collection = xmlDatafile.SelectNodes("/Sections/Section/Cells/Cell");
                // Works on the caller's document in memory and never saves it.
                if (collection == null || collection.Count == 0) return;

                // Tang cot va dong trong file datafile
                foreach (XmlNode node in collection)
                {
                    // Với cột tương đối: kiểm tra tăng column tương đối
                    if (node.Attributes[attrCellID] != null && node.Attributes[attrCellID].Value.IndexOf("_") >= 0)
                    {
                        var _cellID = node.Attributes[attrCellID].Value;
                        // The CellID is split on '_', and its second part must be a number. For
                        // example, in "C_12" the number is 12.
                        var arrCellID = _cellID.Split('_');
                        if (arrCellID.Length > 1)
                        {
                            var so = Convert.ToInt32(arrCellID[1]);
                            // Only cells past the threshold move. With nguong 10 and khoangCach 5,
                            // "C_12" becomes "C_17" while "C_10" stays unchanged.
                            if (so > nguong)
                            {
                                var soMoi = arrCellID[0] + "_" + (so + khoangCach);
                                node.Attributes[attrCellID].Value = soMoi;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // A CellID whose second part is not a number throws and stops the renumbering
                // partway, with cells before it already changed.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Sửa dữ liệu từ này sang thành từ kia trong toàn bộ datafile
        /// </summary>
        public static void Fix05QTTSuaDuLieu(string dataFile, string versionXml, string txtCu, string txtMoi)
        {
            try
            {
                List<FileInfo> lstFile = GetAllPathDatafile(dataFile, versionXml);
                foreach (FileInfo fileEntry in lstFile)
                {
                    XmlDocument xmlDatafile = new XmlDocument();
                    xmlDatafile.XmlResolver = null;
                    xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                    XmlNodeList collection = xmlDatafile.SelectNodes("/Sections/Section/RowData");
                    // Only the RowData text of files that have rows is searched and changed.
                    if (collection == null || collection.Count == 0) continue;

                    var isFix = false;
                    foreach (XmlNode item in collection)
                    {
                        // Scanning stops at the first row that already contains the new text, so
                        // that row and every row after it are left untouched.
                        if (item.InnerText.IndexOf(txtMoi) >= 0) break;
                        if (item.InnerText.IndexOf(txtCu) >= 0)
                        {
                            // Replaces every occurrence of the old text within the row.
                            item.InnerText = item.InnerText.Replace(txtCu, txtMoi);
                            isFix = true;
                        }
                    }

                    if (isFix)
                    {
                        string filePath = fileEntry.DirectoryName + "\\BK\\" + fileEntry.Name;
                        // When a backup already exists, the original stays in place and is
                        // overwritten by the writer below; otherwise it is moved into BK first.
                        if (!File.Exists(filePath)) Directory.Move(fileEntry.FullName, filePath);

                        XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                        using (xmlWriter)
                        {
                            xmlWriter.Formatting = System.Xml.Formatting.Indented;
                            xmlDatafile.Save(xmlWriter);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Replace Dữ liệu datafile, backup & save file
        /// </summary>
        public static void ReplaceDataFileCommon(string dataFileName, string versionXml, string convertType, int versionApp, string tablePath, string txtOld, string txtNew)
        {
            string versionXmlCu = string.Empty;
            string dataFileNameCu = string.Empty;
            string dataFileNameMoi = string.Empty;
            string dataFileBackup = string.Empty;
            try
            {
                string[] arrayKHKK = dataFileName.Split('~');
                // Files are found directly in the DATAFILES folder for the current tax code, not
                // through GetAllPathDatafile.
                DirectoryInfo director = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                string directoryBackupDataFilePath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                // Creates the BK folder up front, so the backup copy further down cannot fail for
                // lack of it.
                if (!Directory.Exists(directoryBackupDataFilePath)) Directory.CreateDirectory(directoryBackupDataFilePath);

                foreach (string masFile in arrayKHKK)
                {
                    // A code matches any file name that contains it; the version check below
                    // narrows the match to names ending in versionXml plus ".xml".
                    foreach (FileInfo fileEntry in director.GetFiles("*" + masFile + "*.xml"))
                    {
                        if (!fileEntry.Name.EndsWith(versionXml + ".xml")) continue;
                        else
                        {
                            // Only convertType "1" does any work; any other value visits the files
                            // but changes nothing.
                            if (convertType == "1")
                            {
                                dataFileNameCu = fileEntry.Name;
                                dataFileBackup = fileEntry.DirectoryName + "\\BK\\" + dataFileNameCu;
                                XmlDocument xmlDatafile = new XmlDocument();
                                xmlDatafile.XmlResolver = null;
                                xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                                var Sections = xmlDatafile.SelectNodes("/Sections/Section");
                                if (Sections == null || Sections.Count == 0) continue;
                                var blnIsFixDataFile = false;
                                foreach (XmlNode node in Sections)
                                {
                                    // Only sections whose TablePath equals tablePath are
                                    // considered, and within them only children whose names
                                    // contain RowData.
                                    if (node.Attributes["TablePath"] == null || node.Attributes["TablePath"].Value != tablePath) continue;
                                    foreach (XmlNode childSection in node.ChildNodes)
                                    {
                                        if (childSection.Name.IndexOf("RowData") < 0) continue;
                                        // The match test is case-insensitive and trimmed, and it
                                        // requires that the new text is not already present. The
                                        // replacement itself is case-sensitive, which keeps a
                                        // second run from applying the same change twice.
                                        if ((childSection.InnerText.ToLower().Trim().IndexOf(txtOld.ToLower().Trim()) >= 0) && (childSection.InnerText.ToLower().Trim().IndexOf(txtNew.ToLower().Trim()) < 0))
                                        {
                                            childSection.InnerText = childSection.InnerText.Replace(txtOld, txtNew);
                                            blnIsFixDataFile = true;
                                        }
                                    }
                                }
                                // Save datafile
                                if (blnIsFixDataFile)
                                {
                                    // A copy, not a move, is kept in BK, and only if no backup
                                    // exists yet. An earlier backup is therefore never replaced,
                                    // and the original stays in place to be overwritten.
                                    if (!File.Exists(dataFileBackup))
                                    {
                                        File.Copy(fileEntry.FullName, dataFileBackup, true);
                                    }

                                    string filePath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + dataFileNameMoi;
                                    // The edited document is written back over the original file.
                                    XmlTextWriter xmlWriter = new XmlTextWriter(fileEntry.FullName, System.Text.Encoding.UTF8);
                                    using (xmlWriter)
                                    {
                                        xmlWriter.Formatting = System.Xml.Formatting.Indented;
                                        xmlDatafile.Save(xmlWriter);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The failure is logged along with a run-log entry; callers see no exception.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
                HTKKFile.LogRun(MethodInfo.GetCurrentMethod().Name, "Loi replace datafile: " + versionXmlCu);
            }
        }

        /// <summary>
        /// Replace Dữ liệu datafile, backup & save file khi thay ds nop thay tncn
        /// </summary>
        public static void ReplaceDataFileDSNopThayTNCN(string dataFileName)
        {
            string dataFileNameCu = string.Empty;
            string dataFileNameMoi = string.Empty;
            string dataFileBackup = string.Empty;
            try
            {
                string[] arrayKHKK = dataFileName.Split('~');
                DirectoryInfo director = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                string directoryBackupDataFilePath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                // Creates the BK folder so the move into it at the end does not fail.
                if (!Directory.Exists(directoryBackupDataFilePath)) Directory.CreateDirectory(directoryBackupDataFilePath);

                foreach (string masFile in arrayKHKK)
                {
                    foreach (FileInfo fileEntry in director.GetFiles("*" + masFile + "*.xml"))
                    {
                        dataFileNameMoi = fileEntry.Name;
                        dataFileNameCu = fileEntry.Name;
                        // The code is removed from the name and the rest is split on '_'. Only
                        // names that leave exactly four parts are converted: "CODE_A_B_C.xml"
                        // leaves "", "A", "B" and "C.xml".
                        string version = dataFileNameMoi.Replace(masFile, "");
                        var arrayVersion = version.Split('_');
                        if (arrayVersion.Length != 4) continue;
                        dataFileBackup = fileEntry.DirectoryName + "\\BK\\" + dataFileNameMoi;
                        XmlDocument xmlDatafile = new XmlDocument();
                        xmlDatafile.XmlResolver = null;
                        xmlDatafile.LoadXml(HTKKFile.LoadFile(fileEntry.FullName));
                        var Sections = xmlDatafile.SelectNodes("/Sections/Section");
                        // The document number is read from the soChungTu header cell and becomes
                        // part of the new name.
                        var soChungTu = HTKKFile.GetValueByAttributes(fileEntry.FullName, "/Sections/Section/Cells/Cell[@Path='HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/soChungTu']");

                        // Save file theo số chứng từ
                        dataFileNameMoi = masFile + "_" + arrayVersion[1] + "_" + soChungTu + "_" + arrayVersion[2] + "_" + arrayVersion[3];
                        // Puts the document number in the middle of the name, so "CODE_A_B_C.xml"
                        // becomes "CODE_A_<soChungTu>_B_C.xml". The new name splits into five
                        // parts, so a later run skips the converted file.
                        var filePath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + dataFileNameMoi;
                        // The renamed copy is written before the original is touched, so a failed
                        // write leaves the original in place.
                        XmlTextWriter xmlWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                        using (xmlWriter)
                        {
                            xmlWriter.Formatting = System.Xml.Formatting.Indented;
                            xmlDatafile.Save(xmlWriter);
                        }
                        // Backup
                        if (File.Exists(dataFileBackup))
                        {
                            // Any earlier backup is replaced, so the original always ends up moved
                            // into BK and only the renamed file remains in the data folder.
                            File.Delete(dataFileBackup);
                        }
                        if (!File.Exists(dataFileBackup))
                        {
                            File.Move(fileEntry.FullName, dataFileBackup);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, exception);
                // Logs the name of the file being processed when the failure happened.
                HTKKFile.LogRun(MethodInfo.GetCurrentMethod().Name, "Loi replace datafile: " + dataFileNameCu);
            }
        }
        #endregion SUA FILE DATAFILE

        #region SUA DATAFILE & KHAI MONUE THUE

        /// <summary>
        /// Tim ID menu theo datafile
        /// </summary>
        public static string TimMenuIdTuDatafile(string dataFile)
        {
            // Menu.xml is loaded from the process's current directory. There is no try block here,
            // so load and parse errors reach the caller.
            XDocument doc01 = XDocument.Load("Menu.xml");
            // Returns the first Menu element whose DataFile exactly matches; later matches are
            // ignored.
            var ele = doc01.Descendants("Menu").FirstOrDefault(x => x.Attribute("DataFile") != null && x.Attribute("DataFile").Value == dataFile);
            if (ele != null)
            {
                return ele.Attribute("ID").Value;
            }
            // An empty string means no menu entry uses this data file.
            return "";
        }

        #endregion SUA DATAFILE & KHAI MONUE THUE
    }
}
