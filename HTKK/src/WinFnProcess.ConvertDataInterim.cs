/*
 * Migrates a taxpayer's saved interim declaration XML files, kept in the DATAFILES folder under
 * the current mst, from one template version to another, and applies configurable in-place data
 * fixes. Each ConverData method splits a '~'-separated list of form names and scans that folder
 * for matching .xml files. It rebuilds each file it accepts, either by patching the user's
 * document, by filling a fresh copy of the new template, or by only restamping its Version. It
 * writes the result under a name whose old version suffix is swapped for the new one, then moves
 * the original into the BK subfolder; a file whose new name already exists is skipped, so
 * converted files are not converted again. ConvertDataCommon reads rules from
 * ConvertDataCommon.xml and, by each rule's Type, hands the data files found through GetInfoInMenu
 * and GetAllPathDatafile to one converter. Type 1 goes to ConvertDataHeaderToSubline, which copies
 * a header cell's value into one column of every grid row.
 */
using System;
using System.IO;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Linq;
using TAX.HTKK.Business;


namespace HTKK
{
    /// <summary>
    /// Dinh nghia cac ham xu ly
    /// </summary>
    public partial class WinFnProcess
    {
        #region Chuyen du lieu Tam ky 05/1_QTT
        /// <summary>
        /// //Convert data tam ky tu 05/1_QTT phat hanh ngay 28/02/2014 qua 05/1_QTT phat hanh ngay 14/07/2014 
        /// </summary>
        /// <param name="dataFileName"></param>
        /// <param name="versionXmlOld"></param>
        /// <param name="versionXml"></param>
        public static void ConverDataVersion05_1_QTT(string dataFileName, string versionXmlOld, string versionXml)
        {
            // Declared outside the try so the catch block can log the path of the file being
            // processed when a failure occurred; it holds the last path assigned, or stays empty
            // if the failure came before the first file.
            string dataFileNamePath = string.Empty;
            string dataFile = string.Empty;
            string idSectionTemplate = string.Empty;
            string fileNameNew = string.Empty;
            string fileNameBK = string.Empty;
            string xmlFilePath = string.Empty;
            string xmlTemplatePath = string.Empty;

            // One try covers the whole scan, so the first exception on any file stops every
            // remaining file and form name; by then that file's new copy may already be written
            // while its original has not yet been moved.
            try
            {
                //Lay Danh sach cac form can convert
                string[] listDataFileName = dataFileName.Split('~');

                //Duyet qua 2 thu muc Quyet toan va Cho xu ly
                DirectoryInfo dirs = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst);
                // Tao thu muc Backup Old 200
                string dirBK = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + "BK";
                // BK must exist before the loop because each converted original is moved into it;
                // GetFiles scans only the top folder, so dataFileOld.DirectoryName is this same
                // folder and fileNameBK always points into this BK.
                if (!Directory.Exists(dirBK))
                    Directory.CreateDirectory(dirBK);
                //lay template
                xmlTemplatePath = HTKKConfig.INTERFACE_TEMPLATES + @"\xml\" + dataFileName + "_" + versionXml + ".xml";
                //Duyet qua cac file can backup
                foreach (string dataFileNameOld in listDataFileName)
                {
                    // The pattern matches the form name anywhere in the file name, in the top
                    // folder only, so originals already moved into BK are not seen again; GetFiles
                    // returns its array before any new file is written, so copies created in this
                    // inner loop are not revisited by it.
                    foreach (FileInfo dataFileOld in dirs.GetFiles("*" + dataFileNameOld + "*.xml"))
                    {
                        // Any file with KHBS in its name is left alone even when it matches the
                        // pattern.
                        if (dataFileOld.Name.Contains("KHBS"))//Loi gap 04/KHBS dunh` version 200
                            continue;
                        dataFile = dataFileOld.Name;
                        dataFileNamePath = dataFileOld.FullName;
                        fileNameNew = dataFile.Replace(dataFileNameOld + "_", "");
                        // This assignment starts again from dataFile and gives the name actually
                        // used: every _versionXmlOld.xml becomes _versionXml.xml, so with old 1.0
                        // and new 2.0, A_1.0.xml becomes A_2.0.xml. When the old suffix is absent
                        // the name is unchanged, the check below finds the file itself, and it is
                        // skipped.
                        fileNameNew = dataFile.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        // The backup keeps the original file name inside BK; if a file of that
                        // name is already there, the move at the end throws and the outer catch
                        // ends the run.
                        fileNameBK = dataFileOld.DirectoryName + @"\" + "BK" + @"\" + dataFile;
                        //File da conver r8, khong can conver nua
                        if (File.Exists(dataFileOld.DirectoryName + @"\" + fileNameNew))
                            continue;

                        #region Xu ly cho gan gia tri sang xml moi
                        XmlDocument xmlTemplateDoc = new XmlDocument();
                        // The template is looked up only once a file actually needs converting; if
                        // it is missing, return ends the whole method and leaves this and every
                        // later file unconverted and in place.
                        if (!File.Exists(xmlTemplatePath))
                            return;
                        //Load file xml template tu cac phien ban khac chua (nham hien thi form giao dien tren man hinh)
                        xmlTemplateDoc.Load(xmlTemplatePath);
                        XmlNodeList xmlTemplateNodeList = xmlTemplateDoc.SelectNodes("/Sections/Section");

                        XmlDocument xmlFileDoc = new XmlDocument();
                        //Load file xml user
                        xmlFileDoc.Load(dataFileNamePath);
                        XmlNodeList xmlFileNodeList = xmlFileDoc.SelectNodes("/Sections/Section");
                        // The third Section of the user's file is treated as the header section; a
                        // file with fewer than three sections makes Item(2) null, and the next
                        // line throws into the outer catch.
                        XmlNode xmlFileHeader = xmlFileNodeList.Item(2);
                        //Xu ly them truong cho gia tri sang xml moi (o day chi them 1 truong)
                        if (xmlFileHeader.ChildNodes[0].ChildNodes.Count == 14)
                        {
                            // When the header's first child holds exactly 14 cells, the last cell
                            // of the template's third section is appended, bringing it to 15;
                            // files with any other count are still saved and moved, changed only
                            // by the Version stamp.
                            var xmlTemplateNode = xmlTemplateNodeList.Item(2).ChildNodes[0];  // Header
                            var lst = xmlTemplateNode.LastChild;//TD41
                            var lastNode = lst.Clone();//TD41
                            // ImportNode is needed because a node owned by the template document
                            // cannot be inserted into the user's document directly; the deep
                            // import also copies its attributes and children.
                            var newNode = xmlFileDoc.ImportNode(lastNode, true);
                            xmlFileHeader.ChildNodes[0].InsertAfter(newNode, xmlFileHeader.ChildNodes[0].LastChild);
                        }

                        // The root's Version attribute is overwritten with the running
                        // application's version on every file that reaches this point.
                        xmlFileDoc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                        xmlFilePath = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + fileNameNew;
                        // XmlTextWriter creates or overwrites the file named fileNameNew in the
                        // same data folder, written as indented UTF-8.
                        using (XmlTextWriter xtw = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8))
                        {
                            xtw.Formatting = Formatting.Indented;
                            xmlFileDoc.Save(xtw);
                        }
                        #endregion

                        //Tao backup cho phien ban cu
                        Directory.Move(dataFileNamePath, fileNameBK);
                    }
                }
            }
            catch (Exception e)
            {
                //Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                // The logged path is the file that was in progress when the exception happened.
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + dataFileNamePath);
            }
        }

        /// <summary>
        /// //Convert data tam ky tu 200/qd-hn phat hanh ngay 18/04/2014 qua 06/qd-hn-2014 ngay 12/08/2014
        /// </summary>
        /// <param name="dataFileName"></param>
        /// <param name="versionXmlOld"></param>
        /// <param name="versionXml"></param>
        public static void ConverDataVersion200_HN_CDKT(string dataFileName, string versionXmlOld, string versionXml)
        {
            // Unlike the 05/1 conversion, the saved output is the new template with the user's
            // values copied into it, so the result has the new template's cells and order rather
            // than the old file's.
            string dataFileNamePath = string.Empty;
            string dataFile = string.Empty;
            string idSectionTemplate = string.Empty;
            string fileNameNew = string.Empty;
            string fileNameBK = string.Empty;
            string xmlFilePath = string.Empty;
            string xmlTemplatePath = string.Empty;

            try
            {
                //Lay Danh sach cac form can convert
                string[] listDataFileName = dataFileName.Split('~');

                //Duyet qua 2 thu muc Quyet toan va Cho xu ly
                DirectoryInfo dirs = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst);
                // Tao thu muc Backup Old 200
                string dirBK = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + "BK";
                if (!Directory.Exists(dirBK))
                    Directory.CreateDirectory(dirBK);
                //lay template
                xmlTemplatePath = HTKKConfig.INTERFACE_TEMPLATES + @"\xml\" + dataFileName + "_" + versionXml + ".xml";
                //Duyet qua cac file can backup
                foreach (string dataFileNameOld in listDataFileName)
                {
                    // Here the file name must start with the form name, and files containing KHBS
                    // are not excluded.
                    foreach (FileInfo dataFileOld in dirs.GetFiles(dataFileNameOld + "*.xml"))
                    {
                        dataFile = dataFileOld.Name;
                        dataFileNamePath = dataFileOld.FullName;
                        fileNameNew = dataFile.Replace(dataFileNameOld + "_", "");
                        // As in the 05/1 conversion, the name actually used is the original with
                        // its old version suffix replaced by the new one.
                        fileNameNew = dataFile.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNameBK = dataFileOld.DirectoryName + @"\" + "BK" + @"\" + dataFile;
                        //File da conver r8, khong can conver nua
                        if (File.Exists(dataFileOld.DirectoryName + @"\" + fileNameNew))
                            continue;

                        #region Xu ly cho gan gia tri sang xml moi
                        // A fresh template document is loaded for every file because the copy
                        // below writes into its Value attributes; reusing one would carry one
                        // file's values into the next.
                        XmlDocument xmlTemplateDoc = new XmlDocument();
                        if (!File.Exists(xmlTemplatePath))
                            return;
                        //Load file xml template tu cac phien ban khac chua (nham hien thi form giao dien tren man hinh)
                        xmlTemplateDoc.Load(xmlTemplatePath);
                        XmlNodeList xmlTemplateNodeList = xmlTemplateDoc.SelectNodes("/Sections/Section");

                        XmlDocument xmlFileDoc = new XmlDocument();
                        //Load file xml user
                        xmlFileDoc.Load(dataFileNamePath);
                        XmlNodeList xmlFileNodeList = xmlFileDoc.SelectNodes("/Sections/Section");
                        // xmlFileAsset first serves the layout check on the third section, then is
                        // reassigned in the loop to each file section paired with a template
                        // section.
                        XmlNode xmlFileAsset = null;
                        XmlNode xmlTempAsset = null;
                        XmlNode xmlFileAsset2 = null;

                        //get section 3 va 4 tao thanh template cho no dong nhat hien thi vi khi
                        //convert 1 so ma template khong dung voi template cua so 3 va 4 se bi bo du.
                        xmlFileAsset = xmlFileNodeList.Item(2);
                        // Conversion goes ahead only when the third section's first child has
                        // exactly 346 cells and the fourth's has exactly 219; any other file is
                        // neither written nor moved, so it is examined again on the next run.
                        if (xmlFileAsset.ChildNodes[0].ChildNodes.Count == 346)//346 so cell trong section
                        {
                            xmlFileAsset2 = xmlFileNodeList.Item(3);
                            if (xmlFileAsset2.ChildNodes[0].ChildNodes.Count == 219)//219 so cell trong section
                            {

                                // Sections are paired by position, template section i with file
                                // section i; if the file has fewer sections than the template,
                                // Item(i) is null and the access below throws into the outer
                                // catch.
                                for (int i = 0; i < xmlTemplateNodeList.Count; i++)
                                {
                                    xmlTempAsset = xmlTemplateNodeList.Item(i);
                                    xmlFileAsset = xmlFileNodeList.Item(i);
                                    for (int j = 0; j < xmlTempAsset.ChildNodes[0].ChildNodes.Count; j++)
                                    {
                                        var sectionTempNodeList = xmlTempAsset.ChildNodes[0].ChildNodes;
                                        var tempAssetNode = sectionTempNodeList.Item(j);
                                        // Cells with a Path attribute are matched by Path: the
                                        // first file cell with an equal Path supplies the Value
                                        // and the search stops, while a template cell with no
                                        // match keeps the template's own value.
                                        if (tempAssetNode.Attributes["Path"] != null)
                                        {
                                            for (int k = 0; k < xmlFileAsset.ChildNodes[0].ChildNodes.Count; k++)
                                            {
                                                var sectionFileNodeList = xmlFileAsset.ChildNodes[0].ChildNodes;
                                                var xmlFileAssetNode = sectionFileNodeList.Item(k);

                                                if (xmlFileAssetNode.Attributes["Path"] != null)
                                                {
                                                    //so sanh do burger, convert lai 
                                                    if (tempAssetNode.Attributes["Path"].Value == xmlFileAssetNode.Attributes["Path"].Value)
                                                    {
                                                        // Only the Value attribute is copied; the template
                                                        // cell's other attributes stay as the new version
                                                        // defines them.
                                                        tempAssetNode.Attributes["Value"].Value = xmlFileAssetNode.Attributes["Value"].Value;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else //Do Gridview
                                        {
                                            // Cells without a Path are matched by CellID instead;
                                            // each file cell compared must carry a CellID, or the
                                            // access throws and the outer catch ends the run.
                                            for (int k = 0; k < xmlFileAsset.ChildNodes[0].ChildNodes.Count; k++)
                                            {
                                                var sectionFileNodeList = xmlFileAsset.ChildNodes[0].ChildNodes;
                                                var xmlFileAssetNode = sectionFileNodeList.Item(k);
                                                if (tempAssetNode.Attributes["CellID"].Value == xmlFileAssetNode.Attributes["CellID"].Value)
                                                {
                                                    tempAssetNode.Attributes["Value"].Value = xmlFileAssetNode.Attributes["Value"].Value;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                //save file
                                xmlTemplateDoc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                                // The filled template, not the user's document, is written under
                                // the new name, and the original is moved to BK only after this
                                // write returns.
                                xmlFilePath = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + fileNameNew;
                                using (XmlTextWriter xtw = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8))
                                {
                                    xtw.Formatting = Formatting.Indented;
                                    xmlTemplateDoc.Save(xtw);
                                }

                                //Tao backup cho phien ban cu
                                Directory.Move(dataFileNamePath, fileNameBK);
                            }
                        }
                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                //Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + dataFileNamePath);
            }
        }

        /// <summary>
        /// //Convert data tam ky tu 200/qd-hn phat hanh ngay 18/04/2014 qua 06/qd-hn-2014 ngay 12/08/2014
        /// </summary>
        /// <param name="dataFileName"></param>
        /// <param name="versionXmlOld"></param>
        /// <param name="versionXml"></param>
        public static void ConverDataVersion200_HN_HDSXKD(string dataFileName, string versionXmlOld, string versionXml)
        {
            // Follows the same scan, naming and backup flow as ConverDataVersion200_HN_CDKT, with
            // a different layout check and a narrower copy rule for Path cells.
            string dataFileNamePath = string.Empty;
            string dataFile = string.Empty;
            string idSectionTemplate = string.Empty;
            string fileNameNew = string.Empty;
            string fileNameBK = string.Empty;
            string xmlFilePath = string.Empty;
            string xmlTemplatePath = string.Empty;

            try
            {
                //Lay Danh sach cac form can convert
                string[] listDataFileName = dataFileName.Split('~');

                //Duyet qua 2 thu muc Quyet toan va Cho xu ly
                DirectoryInfo dirs = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst);
                // Tao thu muc Backup Old 200
                string dirBK = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + "BK";
                if (!Directory.Exists(dirBK))
                    Directory.CreateDirectory(dirBK);
                //lay template
                xmlTemplatePath = HTKKConfig.INTERFACE_TEMPLATES + @"\xml\" + dataFileName + "_" + versionXml + ".xml";
                //Duyet qua cac file can backup
                foreach (string dataFileNameOld in listDataFileName)
                {
                    foreach (FileInfo dataFileOld in dirs.GetFiles(dataFileNameOld + "*.xml"))
                    {
                        dataFile = dataFileOld.Name;
                        dataFileNamePath = dataFileOld.FullName;
                        fileNameNew = dataFile.Replace(dataFileNameOld + "_", "");
                        fileNameNew = dataFile.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNameBK = dataFileOld.DirectoryName + @"\" + "BK" + @"\" + dataFile;
                        //File da conver r8, khong can conver nua
                        if (File.Exists(dataFileOld.DirectoryName + @"\" + fileNameNew))
                            continue;

                        #region Xu ly cho gan gia tri sang xml moi
                        // As in the CDKT conversion, the template is reloaded per file because its
                        // Value attributes are overwritten below.
                        XmlDocument xmlTemplateDoc = new XmlDocument();
                        if (!File.Exists(xmlTemplatePath))
                            return;
                        //Load file xml template tu cac phien ban khac chua (nham hien thi form giao dien tren man hinh)
                        xmlTemplateDoc.Load(xmlTemplatePath);
                        XmlNodeList xmlTemplateNodeList = xmlTemplateDoc.SelectNodes("/Sections/Section");

                        XmlDocument xmlFileDoc = new XmlDocument();
                        //Load file xml user
                        xmlFileDoc.Load(dataFileNamePath);
                        XmlNodeList xmlFileNodeList = xmlFileDoc.SelectNodes("/Sections/Section");
                        XmlNode xmlFileAsset = null;
                        XmlNode xmlTempAsset = null;

                        //get section 3 va 4 tao thanh template cho no dong nhat hien thi vi khi
                        //convert 1 so ma template khong dung voi template cua so 3 va 4 se bi bo du.
                        xmlFileAsset = xmlFileNodeList.Item(0);
                        // Only files whose first section's first child has exactly 65 cells are
                        // converted; all others stay in place, neither rewritten nor moved.
                        if (xmlFileAsset.ChildNodes[0].ChildNodes.Count == 65)//65 so cell trong section
                        {
                            // Template and file sections are paired by index, so the file must
                            // have at least as many sections as the template.
                            for (int i = 0; i < xmlTemplateNodeList.Count; i++)
                            {
                                xmlTempAsset = xmlTemplateNodeList.Item(i);
                                xmlFileAsset = xmlFileNodeList.Item(i);
                                for (int j = 0; j < xmlTempAsset.ChildNodes[0].ChildNodes.Count; j++)
                                {
                                    var sectionTempNodeList = xmlTempAsset.ChildNodes[0].ChildNodes;
                                    var tempAssetNode = sectionTempNodeList.Item(j);
                                    // For Path cells only one mapping exists: template cell C_17
                                    // takes the Value of file cell B_17; every other template cell
                                    // with a Path keeps the template's value, so old values under
                                    // other Paths are not carried over.
                                    if (tempAssetNode.Attributes["Path"] != null)
                                    {
                                        for (int k = 0; k < xmlFileAsset.ChildNodes[0].ChildNodes.Count; k++)
                                        {
                                            var sectionFileNodeList = xmlFileAsset.ChildNodes[0].ChildNodes;
                                            var xmlFileAssetNode = sectionFileNodeList.Item(k);

                                            // File cells without a Path are passed over in this
                                            // search rather than raising an error.
                                            if (xmlFileAssetNode.Attributes["Path"] != null)
                                            {
                                                //so sanh do burger, convert lai 17
                                                if (tempAssetNode.Attributes["Path"].Value == "C_17" &&
                                                    xmlFileAssetNode.Attributes["Path"].Value == "B_17")
                                                {
                                                    tempAssetNode.Attributes["Value"].Value = xmlFileAssetNode.Attributes["Value"].Value;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else //Do Gridview
                                    {
                                        // Grid cells are matched by CellID, the first match wins,
                                        // and an unmatched template cell keeps its template value.
                                        for (int k = 0; k < xmlFileAsset.ChildNodes[0].ChildNodes.Count; k++)
                                        {
                                            var sectionFileNodeList = xmlFileAsset.ChildNodes[0].ChildNodes;
                                            var xmlFileAssetNode = sectionFileNodeList.Item(k);
                                            if (tempAssetNode.Attributes["CellID"].Value == xmlFileAssetNode.Attributes["CellID"].Value)
                                            {
                                                tempAssetNode.Attributes["Value"].Value = xmlFileAssetNode.Attributes["Value"].Value;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }


                            //save file
                            xmlTemplateDoc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                            // The first write under this name creates the file that later runs
                            // find and treat as already converted.
                            xmlFilePath = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + fileNameNew;
                            using (XmlTextWriter xtw = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8))
                            {
                                xtw.Formatting = Formatting.Indented;
                                xmlTemplateDoc.Save(xtw);
                            }

                            //Tao backup cho phien ban cu
                            Directory.Move(dataFileNamePath, fileNameBK);
                        }
                        #endregion
                    }
                }
            }
            catch (Exception e)
            {
                //Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + dataFileNamePath);
            }
        }

        /// <summary>
        /// Convert data tam ky TT156
        ///0101, 0102, 0103,0202, 0303, Bien Lai thanh 05/KHBS
        /// </summary>
        /// <param name="dataFileName"></param>
        /// <param name="versionXmlOld"></param>
        /// <param name="versionXml"></param>
        public static void ConverDataVersionKHBS(string dataFileName, string versionXmlOld, string versionXml)
        {
            // No template is read here: each matching file is reloaded, restamped with the
            // application's Version, saved under the new-version name, and its original moved to
            // BK, with no change to its sections.
            string dataFileNamePath = string.Empty;
            string dataFile = string.Empty;
            string idSectionTemplate = string.Empty;
            string fileNameNew = string.Empty;
            string xmlFilePath = string.Empty;
            string fileNameBK = string.Empty;

            try
            {
                //Lay Danh sach cac form can convert
                string[] listDataFileName = dataFileName.Split('~');
                //Duyet qua thu muc 
                DirectoryInfo dirs = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst);
                // Tao thu muc Backup Old 200
                string dirBK = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + "BK";
                if (!Directory.Exists(dirBK))
                    Directory.CreateDirectory(dirBK);
                //Duyet qua cac file can backup
                foreach (string dataFileNameOld in listDataFileName)
                {
                    // The pattern needs an underscore right before the form name, so for form 0101
                    // a name such as A_0101_x.xml matches but 0101_x.xml does not.
                    foreach (FileInfo dataFileOld in dirs.GetFiles("*_" + dataFileNameOld + "*.xml"))
                    {
                        dataFile = dataFileOld.Name;
                        dataFileNamePath = dataFileOld.FullName;
                        fileNameNew = dataFile.Replace(dataFileNameOld + "_", "");
                        // The new name is the original with its old version suffix replaced by the
                        // new one.
                        fileNameNew = dataFile.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNameBK = dataFileOld.DirectoryName + @"\" + "BK" + @"\" + dataFile;
                        //File da conver r8, khong can conver nua
                        if (File.Exists(dataFileOld.DirectoryName + @"\" + fileNameNew))
                            continue;

                        #region Xu ly cho gan gia tri sang xml moi

                        XmlDocument doc = new XmlDocument();
                        doc.Load(dataFileNamePath);
                        // Only the root's Version attribute changes; every section and cell is
                        // written back as loaded.
                        doc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                        xmlFilePath = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + fileNameNew;
                        using (XmlTextWriter xtw = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8))
                        {
                            xtw.Formatting = Formatting.Indented;
                            doc.Save(xtw);
                        }
                        #endregion

                        //Tao backup cho phien ban cu
                        Directory.Move(dataFileNamePath, fileNameBK);
                    }
                }

            }
            catch (Exception e)
            {
                //Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + dataFileNamePath);
            }
        }

        /// <summary>
        /// Convert data tam ky 01/LPMB theo TT80
        /// </summary>
        /// <param name="dataFileName"></param>
        /// <param name="versionXmlOld"></param>
        /// <param name="versionXml"></param>
        public static void ConverData01LPMB_TT80(string dataFileName, string versionXmlOld, string versionXml)
        {
            // Patches the user's own document rather than filling the template: in a matching file
            // it rewrites one header cell's Path and inserts one table node taken from the
            // template.
            string dataFileNamePath = string.Empty;
            string dataFile = string.Empty;
            string idSectionTemplate = string.Empty;
            string fileNameNew = string.Empty;
            string xmlFilePath = string.Empty;
            string fileNameBK = string.Empty;

            try
            {
                //Lay Danh sach cac form can convert
                string[] listDataFileName = dataFileName.Split('~');
                //Duyet qua thu muc 
                DirectoryInfo dirs = new DirectoryInfo(HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst);
                // Tao thu muc Backup Old 200
                string dirBK = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + "BK";
                if (!Directory.Exists(dirBK))
                    Directory.CreateDirectory(dirBK);
                //lay template
                string xmlTemplatePath = HTKKConfig.INTERFACE_TEMPLATES + @"\xml\" + dataFileName + "_" + versionXml + ".xml";
                // The template is loaded once, before any file; below it is only read and cloned,
                // never modified, so one copy serves every file. If it is missing, return ends the
                // method before any file is touched.
                XmlDocument xmlTemplateDoc = new XmlDocument();
                if (!File.Exists(xmlTemplatePath))
                    return;
                xmlTemplateDoc.Load(xmlTemplatePath);
                XmlNodeList xmlTemplateNodeList = xmlTemplateDoc.SelectNodes("/Sections/Section");
                //Duyet qua cac file can backup
                foreach (string dataFileNameOld in listDataFileName)
                {
                    // Files whose new name already exists are skipped, and each converted original
                    // is moved to BK.
                    foreach (FileInfo dataFileOld in dirs.GetFiles("*" + dataFileNameOld + "*.xml"))
                    {
                        dataFile = dataFileOld.Name;
                        dataFileNamePath = dataFileOld.FullName;
                        fileNameNew = dataFile.Replace(dataFileNameOld + "_", "");
                        fileNameNew = dataFile.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNameBK = dataFileOld.DirectoryName + @"\" + "BK" + @"\" + dataFile;
                        //File da conver r8, khong can conver nua
                        if (File.Exists(dataFileOld.DirectoryName + @"\" + fileNameNew))
                            continue;
                        //doc file 
                        XmlDocument xmlDoc = new XmlDocument();
                        #region Xu ly cho gan gia tri sang xml moi hop xml

                        xmlDoc.Load(dataFileNamePath);
                        XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/Sections/Section");
                        //Xu ly cho gia tri sang xml moi.
                        if (xmlNodeList.Count != 5)
                        {
                            // Files without exactly five sections are skipped and left in place.
                            continue;
                        }
                        // The 17-child check marks the old layout; after conversion the same
                        // header holds 18 children, so a converted file would not pass this check
                        // again.
                        if (xmlNodeList.Item(1).ChildNodes[0].ChildNodes.Count == 17)
                        {
                            //Header
                            var tempNode = xmlTemplateNodeList.Item(1);
                            var newNodeTemplate = tempNode.ChildNodes[0];  // Header
                            var nodeListTemplate = newNodeTemplate.ChildNodes;
                            // In the template's second-section header, child 1 supplies the new
                            // Path and child 2 is the table that gets inserted.
                            var lastTemplate = nodeListTemplate.Item(1);

                            //data
                            var lstData = xmlNodeList.Item(1);
                            var newNodeData = lstData.ChildNodes[0];  // Header
                            var nodeListData = newNodeData.ChildNodes;
                            // Child 1 of the file's second-section header receives the template's
                            // Path while keeping its own Value.
                            var lastData = nodeListData.Item(1);

                            //set xml
                            var strPath = lastTemplate.Attributes["Path"].Value;
                            // Only the Path attribute is rewritten; the access throws into the
                            // outer catch if either node has no Path attribute.
                            lastData.Attributes["Path"].Value = strPath;

                            var lastNode = nodeListTemplate.Item(2);//table
                            var lstNode = lastNode.Clone();//table
                            var newNode = xmlDoc.ImportNode(lstNode, true);
                            // The imported table goes right after child 1 and becomes child 2, its
                            // position in the template; children [c0, c1, c2, ...] become [c0, c1,
                            // table, c2, ...].
                            newNodeData.InsertAfter(newNode, newNodeData.ChildNodes[1]);


                            // Version is set, and the file written and moved, only for files that
                            // actually received the new table.
                            xmlDoc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                            xmlFilePath = HTKKConfig.DATAFILES + @"\" + WinSettings.HTKKHeaderInfo.mst + @"\" + fileNameNew;
                            // The new file is written before the old one is moved to BK.
                            using (XmlTextWriter xtw = new XmlTextWriter(xmlFilePath, System.Text.Encoding.UTF8))
                            {
                                xtw.Formatting = Formatting.Indented;
                                xmlDoc.Save(xtw);
                            }

                            //Tao backup cho phien ban cu
                            Directory.Move(dataFileNamePath, fileNameBK);
                        }
                        #endregion
                    }
                }

            }
            catch (Exception e)
            {
                //Log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + dataFileNamePath);
            }
        }

        /// <summary>
        /// Convert data dynamic
        /// </summary>
        public static void ConvertDataCommon()
        {
            // A failure to load or read the rules file is logged by the outer catch, and then
            // nothing is converted.
            try
            {
                //Doc cac cau hinh
                XmlDocument xmlDoc = new XmlDocument();
                // The relative file name is resolved against the process's current directory, not
                // against the data folder.
                xmlDoc.Load("ConvertDataCommon.xml");
                //Convert cac thu tuc dong
                var lstItem = xmlDoc.SelectNodes("/Sections/Section/Items/Item");
                // A rules file with no Item nodes means there is no work.
                if (lstItem == null || lstItem.Count == 0) return;
                foreach (XmlNode itemConfig in lstItem)
                {
                    // Each rule has its own try, so one bad rule, such as a non-numeric Type that
                    // makes Convert.ToInt32 throw, is logged and the next rule still runs; an
                    // exception escaping a converter ends only the remaining files of that rule.
                    try
                    {
                        // Missing numeric attributes fall back to -1 and a missing ID to an empty
                        // string; values are trimmed first, so " 2 " parses as 2.
                        int typeConfig = itemConfig.Attributes["Type"] != null ? Convert.ToInt32(itemConfig.Attributes["Type"].Value.Trim()) : -1;
                        int dynamicConfig = itemConfig.Attributes["Dynamic"] != null ? Convert.ToInt32(itemConfig.Attributes["Dynamic"].Value.Trim()) : -1;
                        int sheetIndexConfig = itemConfig.Attributes["SheetIndex"] != null ? Convert.ToInt32(itemConfig.Attributes["SheetIndex"].Value.Trim()) : -1;
                        string id = itemConfig.Attributes["ID"] != null ? itemConfig.Attributes["ID"].Value.Trim() : "";

                        if (typeConfig == -1)
                        {
                            // A rule without a Type attribute is ignored.
                            continue;
                        }

                        //Lay duong dan de quet tep tin
                        string folderName = "";
                        string preFolderMonth = "";
                        string preFolderYear = "";
                        // GetInfoInMenu fills the three folder values by reference from the rule's
                        // ID and SheetIndex; a rule for which folderName or preFolderYear stays
                        // empty is skipped.
                        GetInfoInMenu(id, sheetIndexConfig, ref folderName, ref preFolderMonth, ref preFolderYear);
                        if (string.IsNullOrEmpty(folderName) || string.IsNullOrEmpty(preFolderYear))
                        {
                            continue;
                        }
                        //Duyet thu muc dang input hay dang đa nhap
                        for (int i = 0; i <= 1; i++)
                        {
                            // There are two passes under preFolderYear, i = 0 with folderName and
                            // i = 1 with preFolderMonth, and a null or empty file list skips only
                            // that pass.
                            var lstFile = GetAllPathDatafile(preFolderYear, i == 0 ? folderName : preFolderMonth);
                            if (lstFile == null || lstFile.Count == 0)
                            {
                                continue;
                            }
                            foreach (FileInfo file in lstFile)
                            {
                                // Type selects one converter for every file of the rule; values
                                // outside 1 to 6 walk the files without doing anything.
                                if (typeConfig == 1)
                                {
                                    // ConvertDataHeaderToSubline catches and logs its own errors,
                                    // so one bad file does not stop the rule's remaining files.
                                    ConvertDataHeaderToSubline(id, itemConfig, typeConfig, sheetIndexConfig, file);
                                }
                                if (typeConfig == 2)
                                {
                                    ConvertDataCQTChiCucTuCQTCapCucCungDong(id, itemConfig, typeConfig, sheetIndexConfig, file);
                                }
                                if (typeConfig == 3)
                                {
                                    ConvertDataTinhHuyenTuCQTCungDong(id, itemConfig, typeConfig, sheetIndexConfig, file);
                                }
                                if (typeConfig == 4)
                                {
                                    ConvertDataLayTieuMucTheoHH(id, itemConfig, typeConfig, sheetIndexConfig, file);
                                }
                                if (typeConfig == 5)
                                {
                                    ConvertDataSetDataStatic(id, itemConfig, typeConfig, sheetIndexConfig, file);
                                }
                                if (typeConfig == 6)
                                {
                                    // Type 6 is the one branch whose call does not receive
                                    // typeConfig.
                                    SetAttributeDataStatic(id, itemConfig, sheetIndexConfig, file);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and moves on to the next rule.
                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Chuyen header thanh subline, if header thay doi, subline thay doi
        /// </summary>
        /// <param name="id"></param>
        /// <param name="itemConfig"></param>
        /// <param name="typeConfig"></param>
        /// <param name="sheetIndexConfig"></param>
        /// <param name="file"></param>
        public static void ConvertDataHeaderToSubline(string id, XmlNode itemConfig, int typeConfig, int sheetIndexConfig,
                                                FileInfo file)
        {
            // Copies one header value into one column of every grid row in the sections named by
            // the rule, and overwrites the file only when at least one cell really changed; any
            // error is logged here rather than passed back to ConvertDataCommon.
            try
            {
                // TablePath names the Section Id, HeaderPath the header cell to read, and Subline
                // the RowInfo Path that marks which column to overwrite; all three are trimmed.
                string tablePathConfig = itemConfig.Attributes["TablePath"] != null ? itemConfig.Attributes["TablePath"].Value.Trim() : "";
                string headerPathConfig = itemConfig.Attributes["HeaderPath"] != null ? itemConfig.Attributes["HeaderPath"].Value.Trim() : "";
                string sublinePath = itemConfig.Attributes["Subline"] != null ? itemConfig.Attributes["Subline"].Value.Trim() : "";
                //doc xml
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(file.FullName);
                var lstSection = xmlDoc.SelectNodes("/Sections/Section");
                if (lstSection == null) return;
                // Several sections may share the Id, and every one of them is processed; Id is
                // compared after trimming.
                var section = lstSection.Cast<XmlNode>().Where(x => x.Attributes["Id"] != null &&
                                                                x.Attributes["Id"].Value.Trim() == tablePathConfig);
                if (section == null || section.Count() == 0) return;
                //lay section template
                bool changeData = false;
                // changeData is shared by all matching sections, so a change in any one of them
                // causes the whole document to be saved.
                foreach (XmlNode itemSection in section)
                {
                    // A section with no RowData children has no grid rows and is skipped.
                    var sectionItem = itemSection.Cast<XmlNode>().Where(x => x.Name == "RowData");
                    if (sectionItem == null || sectionItem.Count() == 0) continue;
                    var sectionHeader = itemSection.Cast<XmlNode>().FirstOrDefault(x => x.Name == "Header");
                    // The header cell is found by its trimmed Path; if it is absent or has no
                    // Value attribute, the section is skipped.
                    var tempHeader = sectionHeader.Cast<XmlNode>().FirstOrDefault(x => x.Attributes["Path"] != null && x.Attributes["Path"].Value.Trim() == headerPathConfig);
                    if (tempHeader == null || tempHeader.Attributes["Value"] == null)
                    {
                        continue;
                    }
                    //row info
                    var rowInfo = itemSection.Cast<XmlNode>().FirstOrDefault(x => x.Name == "RowInfo");
                    // The header value is trimmed before it is compared and stored, so a row value
                    // differing only by surrounding spaces still counts as a change.
                    string valueHeader = tempHeader.Attributes["Value"].Value.Trim();
                    // The index i of the RowInfo child whose Path equals Subline is the column
                    // index within each row; if several RowInfo children share that Path, each of
                    // their columns is set. With RowInfo Paths A, B, C and Subline B, i = 1, so
                    // the second value of every row is replaced.
                    for (int i = 0; i < rowInfo.ChildNodes.Count; i++)
                    {
                        if (rowInfo.ChildNodes[i] != null && rowInfo.ChildNodes[i].Attributes["Path"] != null &&
                            rowInfo.ChildNodes[i].Attributes["Path"].Value.Trim() == sublinePath)
                        {
                            foreach (XmlNode grid in sectionItem)
                            {
                                // Each row's InnerText is split on ### with
                                // GeneralFunctions.SplitString2, and the resulting list is
                                // addressed by the column index i.
                                var listValue = GeneralFunctions.SplitString2(grid.InnerText, "###");
                                // Rows with too few values for column i are left as they are
                                // rather than extended.
                                if (listValue.Count > i)
                                {
                                    // changeData is raised only when the stored value really
                                    // differs, so a file that already matches is not rewritten.
                                    if (listValue[i] != valueHeader)
                                    {
                                        listValue[i] = valueHeader;
                                        changeData = true;
                                    }

                                }
                                // Every row's text is rejoined with ###, but this in-memory
                                // rewrite reaches disk only if changeData is set.
                                grid.InnerText = GeneralFunctions.ListToString(listValue, "###");
                            }
                        }
                    }
                }
                //kiem tra thay doi
                if (changeData)
                {
                    // The original file is overwritten in place as indented UTF-8, and no BK copy
                    // is made, unlike in the version conversions.
                    using (XmlTextWriter xtw = new XmlTextWriter(file.FullName, System.Text.Encoding.UTF8))
                    {
                        xtw.Formatting = Formatting.Indented;
                        xmlDoc.Save(xtw);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
