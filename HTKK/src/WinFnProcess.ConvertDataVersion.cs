/*
 * Migrates saved declaration XML files in the taxpayer's data folder to a new version. Each
 * matching file is loaded, stamped with the application version and saved under a name whose old
 * version suffix becomes the new one. The original is then moved into a BK backup subfolder. Both
 * methods take a '~'-separated list of file prefixes and skip any file whose new-named copy
 * already exists, so rerunning them leaves converted files alone. The 02GTGT variant also pads the
 * second section of older files with rows from the new version's interface template.
 */
using System;
using System.Text;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using System.IO;

namespace HTKK
{
    public partial class WinFnProcess
    {
        //Chuyển đổi dữ liệu

        public static void ConverDataVersion(string dataFileName, string versionXmlOld, string versionXml)
        {
            string fileFullname = string.Empty;
            string fileName = string.Empty;
            string fileName1 = string.Empty;
            string fileName2 = string.Empty;
            string dir;
            string fileNewNameBackup;
            try
            {
                // Each '~'-separated prefix is scanned in turn, so "A~B" handles A_*.xml files and
                // then B_*.xml files.
                string[] dataFileNameList = dataFileName.Split('~');
                var di = new System.IO.DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                dir = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                // The BK folder must exist before the final move of each original file into it.
                if (System.IO.Directory.Exists(dir) == false) { System.IO.Directory.CreateDirectory(dir); }

                foreach (string item in dataFileNameList)
                {

                    foreach (System.IO.FileInfo file in di.GetFiles(item + "_*.xml"))
                    {
                        fileName = file.Name;
                        fileFullname = file.FullName;
                        fileName1 = fileName.Replace(item + "_", "");
                        // Example: with item "01", file "01_2020_1.xml", old "1" and new "2",
                        // fileName1 is "2020_1.xml" and fileName2 is "01_2020_2.xml".
                        fileName2 = item + "_" + fileName1.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNewNameBackup = file.DirectoryName + "\\BK\\" + fileName;
                        // This also skips files whose name lacks the old suffix, since fileName2
                        // then equals fileName and names the file itself.
                        if (System.IO.File.Exists(file.DirectoryName + "\\" + fileName2))
                        {
                            continue;
                        }
                        XmlDocument doc = new XmlDocument();
                        doc.Load(fileFullname);

                        doc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);

                        string xmlFileNew = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileName2;

                        using (var writer = new XmlTextWriter(xmlFileNew, Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            doc.Save(writer);
                        }
                        // Directory.Move also moves a single file, and it runs only after the new
                        // copy is written, so a failed save leaves the original in place. A
                        // same-named file already in BK makes the move throw.
                        System.IO.Directory.Move(fileFullname, fileNewNameBackup);


                    }
                }

            }
            catch (Exception ex)
            {

                // fileFullname names the last file reached, or is empty if the failure came before
                // any file. Files after a failure are not processed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + fileFullname);
            }
        }
        public static void ConverDataVersion02GTGT(string dataFileName, string versionXmlOld, string versionXml)
        {
            string fileFullname = string.Empty;
            string fileName = string.Empty;
            string fileName1 = string.Empty;
            string fileName2 = string.Empty;
            string dir;
            string fileNewNameBackup;
            string xmlFileOld;
           
            try
            {
                string[] dataFileNameList = dataFileName.Split('~');
                var di = new System.IO.DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                dir = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\BK";
                if (System.IO.Directory.Exists(dir) == false) { System.IO.Directory.CreateDirectory(dir); }

                // The template path uses the whole dataFileName rather than each item, together
                // with the new version.
                xmlFileOld = HTKKConfig.INTERFACE_TEMPLATES + "\\xml\\" + dataFileName + "_" + versionXml + ".xml";
                foreach (string item in dataFileNameList)
                {

                    // Unlike the method above, the prefix may appear anywhere in the name.
                    foreach (System.IO.FileInfo file in di.GetFiles("*" + item + "*.xml"))
                    {
                        // Files with KHBS in the name are left unconverted.
                        if (file.Name.Contains("KHBS"))
                        {
                            continue;
                        }
                        fileName = file.Name;
                        fileFullname = file.FullName;

                        fileName1 = fileName.Replace(item + "_", "");
                        // The suffix swap runs on the full file name, e.g. "x_1.xml" becomes
                        // "x_2.xml" for old "1" and new "2".
                        fileName2 = fileName.Replace("_" + versionXmlOld + ".xml", "_" + versionXml + ".xml");
                        fileNewNameBackup = file.DirectoryName + "\\BK\\" + fileName;
                        if (System.IO.File.Exists(file.DirectoryName + "\\" + fileName2))
                        {
                            continue;
                        }

                        
                        XmlDocument d = new XmlDocument();
                        // A missing template ends the whole method without any log entry, leaving
                        // the remaining files unconverted.
                        if (System.IO.File.Exists(xmlFileOld) == false) return;
                        d.Load(xmlFileOld);
                        XmlNodeList nodeL = d.SelectNodes("/Sections/Section");

                        // xml input

                        XmlDocument docInput = new XmlDocument();
                        docInput.Load(fileFullname);
                        XmlNodeList nodeLInput = docInput.SelectNodes("/Sections/Section");
                        // Item(1) is the second Section. Its first child holding exactly 15
                        // children marks a file that still needs the template rows.
                        XmlNode nodeEleInput = nodeLInput.Item(1);
                        if (nodeEleInput.ChildNodes[0].ChildNodes.Count == 15)
                        {
                            // Thêm mới node 
                            XmlNode nodeXtr = nodeL.Item(1).ChildNodes[0];
                            XmlNodeList nodeLE = nodeXtr.ChildNodes;
                            // Inserting template children 9 down to 0, each at the front, leaves
                            // them in order 0..9 ahead of the existing 15, giving 25.
                            for (int q = 9; q >= 0; q--)
                            {
                                XmlNode node1 = nodeLE.Item(q);

                                XmlNode node = node1.Clone();
                                // The copy must be imported into docInput, because a node owned by
                                // the template document cannot be inserted there directly.
                                XmlNode i = docInput.ImportNode(node, true);
                                nodeEleInput.ChildNodes[0].InsertBefore(i,nodeEleInput.ChildNodes[0].FirstChild);
                                
                            }
                        }
                        // The version stamp is applied whether or not rows were added.
                        docInput.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);

                        string xmlFileNew = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileName2;

                        using (var writer = new XmlTextWriter(xmlFileNew, Encoding.UTF8))
                        {
                            writer.Formatting = Formatting.Indented;
                            docInput.Save(writer);
                        }
                        System.IO.Directory.Move(fileFullname, fileNewNameBackup);


                    }
                }

            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + fileFullname);
            }
        }



    }
}
