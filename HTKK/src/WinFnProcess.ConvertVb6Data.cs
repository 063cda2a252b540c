/*
 * Converts one old-layout XML data file into the layout of the current form template, then writes
 * the result under DATAFILES in a folder named by HTKKHeaderInfo.mst. The old file name is first
 * resolved to a new data file name, a form ID and a template version, using ConverDataFile.xml and
 * the menu's Validity sheets. The matching template is then filled section by section: static
 * sections are filled through a cell-ID map, and dynamic sections are filled by cloning template
 * blocks or by appending "###"-joined rows. A running count of inserted rows (tanglendatafileNew)
 * and a row limit (tanggioihanrow) carry over from one section to the next in document order, so
 * later cell IDs are matched and shifted against earlier growth. Problems are reported as one
 * padded line in listFileError, and no exception leaves the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Reflection;
using System.Text.RegularExpressions;
using TAX.HTKK.ComputeHash;
using System.Security.Cryptography;
using Ionic.Zip;
using System.Web;
using TAX.HTKK.Utilities.Core;
using System.Management;
using TAX.HTKK.Utilities;

namespace HTKK
{
    public partial class WinFnProcess
    {
        /// <summary>
        /// listFileError starts empty on every call, and at most one message is appended to it,
        /// because each append is followed by a return or is the last step of the catch block. Each
        /// message is maTK padded to 50 characters followed by the text, so a caller can collect
        /// several calls into a column. Some paths (no underscore in the name, a Header_01 file, a
        /// missing template) return with listFileError still empty and write nothing.
        /// </summary>
        public static void ConverDataVb6(string pathDataFileOld, out string listFileError)
        {
            string maTK = "";
            listFileError = "";
            string dataFileOld = string.Empty;
            string dataFileNew = string.Empty;
            string idTK = string.Empty;
            string versionXML = string.Empty;
            string dataFileInput = pathDataFileOld;
            string _fileNameFullOld = string.Empty;
            // Row limit used when static cells are mapped. A target row above this limit is moved
            // back by the rows already inserted. It starts at 0 and is raised by the dynamic
            // branches, and it is never reset between sections.
            int tanggioihanrow = 0;
            // Form IDs tested with IndexOf against this text. For these forms, a dynamic block is
            // cloned only for old rows whose last cell is "x" or has PageBreak "1". For other
            // forms, every old row under a header gets its own block.
            string _sheetkhongnhan = "01;94;96;97;03";
            try
            {
                // Takes the text after the last directory separator and removes every ".xml" from
                // it. The result becomes both the lookup key and maTK, the label used in error
                // lines.
                int poss = pathDataFileOld.LastIndexOf(Path.DirectorySeparatorChar);
                string fileName = dataFileInput.Substring(poss + 1, pathDataFileOld.Length - poss - 1).Replace(".xml", "");
                maTK = fileName;
                // Names without an underscore, and header files containing "Header_01", are
                // skipped silently: no file is written and no error line is added.
                if (fileName.IndexOf("_") == -1)
                    return;
                if (fileName.IndexOf("Header_01") > -1)
                    return;
                string fileNameOld = fileName;
                // When the name starts with "bs", every occurrence of the text before the first
                // underscore, plus that underscore, is removed, so that lookups use the base name.
                // Example: "bs2_AB_X" becomes "AB_X".
                if (fileName.IndexOf("bs") == 0)
                {
                    fileNameOld = fileName.Replace(fileName.Split('_')[0] + "_", "");
                }

                XmlDataDocument xmlDocMenu = new XmlDataDocument();

                XmlDocument docConver = new XmlDocument();
                // ConverDataFile.xml supplies the Map nodes, which give old-to-new file names and
                // cell mappings. The sheets come from the menu document already held in
                // WinSettings, so the XmlDataDocument created just above is replaced before it is
                // used.
                docConver.LoadXml(HTKKFile.LoadFile("ConverDataFile.xml"));
                xmlDocMenu = WinSettings.xmlDocMenu;
                XmlNodeList listSheet = xmlDocMenu.SelectNodes("/Root/Menu/Validity/Sheet");
                XmlNodeList nodeList = null;


                // All three values are still empty here, so this first lookup always runs. It uses
                // the first Map whose DataFileOld is a prefix of the base name.
                if (HTKKFormater.isNullString(dataFileNew) || HTKKFormater.isNullString(idTK) || HTKKFormater.isNullString(versionXML))
                {
                    nodeList = docConver.SelectNodes("/Root/Map");
                    foreach (XmlNode nodeLoop in nodeList)
                    {
                        if (nodeLoop.Attributes["DataFileOld"] != null && fileNameOld.IndexOf(nodeLoop.Attributes["DataFileOld"].Value) == 0)
                        {
                            dataFileOld = nodeLoop.Attributes["DataFileOld"] == null ? "" : nodeLoop.Attributes["DataFileOld"].Value;
                            dataFileNew = nodeLoop.Attributes["DataFile"] == null ? "" : nodeLoop.Attributes["DataFile"].Value;
                            foreach (XmlNode sheetLoop in listSheet)
                            {
                                // Both sides get a trailing underscore, so a sheet "AB" matches
                                // the new name "AB_1" or "AB" but not "ABC". The form ID and
                                // version are read from the sheet's grandparent node, and the dots
                                // are removed from the version, so "2.1.0" becomes "210".
                                if (sheetLoop.Attributes["DataFile"] != null &&
                                    (dataFileNew + "_").IndexOf(sheetLoop.Attributes["DataFile"].Value.ToString() + "_") == 0)
                                {
                                    idTK = sheetLoop.ParentNode.ParentNode.Attributes["ID"] == null ? "" : sheetLoop.ParentNode.ParentNode.Attributes["ID"].Value;
                                    versionXML = sheetLoop.ParentNode.ParentNode.Attributes["VersionXML"] == null ? "" : sheetLoop.ParentNode.ParentNode.Attributes["VersionXML"].Value.Replace(".", "");
                                    // For file names containing KHBS, the version comes from
                                    // VersionKHBS instead, and an empty string is used if that
                                    // attribute is absent.
                                    if (fileName.IndexOf("KHBS") >= 0)
                                        versionXML = sheetLoop.ParentNode.ParentNode.Attributes["VersionKHBS"] == null ? "" : sheetLoop.ParentNode.ParentNode.Attributes["VersionKHBS"].Value.Replace(".", "");
                                    break;
                                }
                            }
                            // Stops at the first matching Map even when no sheet matched it. In
                            // that case idTK and versionXML stay empty, and the second lookup
                            // below takes over.
                            break;
                        }
                    }
                }


                // Fallback lookup. It finds the first menu sheet whose DataFile, plus an
                // underscore, starts the base name, excluding empty and "KHBS" entries. Both the
                // old and new names are then set to that DataFile.
                if (HTKKFormater.isNullString(dataFileNew) || HTKKFormater.isNullString(idTK) || HTKKFormater.isNullString(versionXML))
                {
                    foreach (XmlNode sheetLoop in listSheet)
                    {
                        if (sheetLoop.Attributes["DataFile"] != null && fileNameOld.IndexOf(sheetLoop.Attributes["DataFile"].Value + "_") == 0
                               && !HTKKFormater.isNullString(sheetLoop.Attributes["DataFile"].Value) && !sheetLoop.Attributes["DataFile"].Value.Equals("KHBS"))
                        {
                            var dsbs = fileNameOld.Replace(sheetLoop.Attributes["DataFile"].Value + "_", "");
                            // dsbs is the part of the name after "DataFile_". The sheet is skipped
                            // when that part is longer than 2 characters, its first two characters
                            // convert to 0, and it starts with none of the listed prefixes. Parts
                            // of 2 characters or fewer are never skipped by this test.
                            if (!dsbs.StartsWith("DT") && !dsbs.StartsWith("CTDC") && !dsbs.StartsWith("LNDC")
                                && !dsbs.StartsWith("L") && !dsbs.StartsWith("KTN") && !dsbs.StartsWith("CD")
                                && !dsbs.StartsWith("Q") && dsbs.Length > 2 && (ConvertHelpers.ConvertToInt(dsbs.Substring(0, 2)) == 0)
                                && !dsbs.StartsWith("DK"))
                            {
                                continue;
                            }
                            // A remainder starting with "DK" is accepted only by a sheet whose own
                            // DataFile contains "DK".
                            if (dsbs.StartsWith("DK") && sheetLoop.Attributes["DataFile"].Value.IndexOf("DK") == -1)
                            {
                                continue;
                            }
                            dataFileOld = sheetLoop.Attributes["DataFile"] == null ? "" : sheetLoop.Attributes["DataFile"].Value;
                            dataFileNew = sheetLoop.Attributes["DataFile"] == null ? "" : sheetLoop.Attributes["DataFile"].Value;
                            idTK = sheetLoop.ParentNode.ParentNode.Attributes["ID"] == null ? "" : sheetLoop.ParentNode.ParentNode.Attributes["ID"].Value;
                            versionXML = sheetLoop.ParentNode.ParentNode.Attributes["VersionXML"] == null ? "" : sheetLoop.ParentNode.ParentNode.Attributes["VersionXML"].Value.Replace(".", "");
                            if (fileName.IndexOf("KHBS") >= 0)
                                versionXML = sheetLoop.ParentNode.ParentNode.Attributes["VersionKHBS"] == null ? "" : sheetLoop.ParentNode.ParentNode.Attributes["VersionKHBS"].Value.Replace(".", "");
                            break;
                        }
                    }
                }

                // If either lookup leaves any of the three values empty, one error line is added
                // and nothing is written.
                if (HTKKFormater.isNullString(dataFileNew) || HTKKFormater.isNullString(idTK) || HTKKFormater.isNullString(versionXML))
                {
                    listFileError += maTK.PadRight(50, ' ') + "Không tìm thấy phiên bản tờ khai trên ứng dụng mới.";
                    return;
                }

                // Gets all Map nodes for the new data file. Both the row offset and the cell map
                // below are read from this set.
                nodeList = docConver.SelectNodes("/Root/Map[@DataFile='" + dataFileNew + "']");
                int DongThayDoi = 0;
                // Only form "01" uses a row offset. It is the first ROW_NCKT_HTKK found among the
                // Maps, defaulting to 0. For every other form DongThayDoi stays 0, and the shifts
                // that use it have no effect.
                if (idTK == "01")
                {
                    foreach (XmlNode data in nodeList)
                    {
                        if (data.Attributes["ROW_NCKT_HTKK"] != null)
                        {
                            DongThayDoi = ConvertHelpers.ConvertToInt(data.Attributes["ROW_NCKT_HTKK"].Value, 0);
                            break;
                        }
                    }
                }


                // Maps a new cell ID to its old cell ID, taken only from Maps where both CELL_NEW
                // and CELL_OLD are present and non-empty. Static cells without an entry fall back
                // to matching by their own ID.
                Dictionary<string, string> dicCell = new Dictionary<string, string>();
                foreach (XmlNode data in nodeList)
                {
                    if (data.Attributes["CELL_NEW"] != null && data.Attributes["CELL_OLD"] != null && !HTKKFormater.isNullString(data.Attributes["CELL_NEW"].Value)
                        && !HTKKFormater.isNullString(data.Attributes["CELL_OLD"].Value))
                    {
                        dicCell.AddOrUpdateDicStr(data.Attributes["CELL_NEW"].Value, data.Attributes["CELL_OLD"].Value);
                    }
                }


                // The template path is INTERFACE_TEMPLATES\Xml\<DataFile>_<version>.xml. If that
                // file is missing, the method returns without adding an error line.
                _fileNameFullOld = HTKKConfig.INTERFACE_TEMPLATES + "\\Xml\\" + dataFileNew + "_" + versionXML + ".xml";

                // The template is the document that gets filled in and saved. The old file is read
                // only as a source of values.
                XmlDocument dataFileInputDoc = new XmlDocument();
                if (!File.Exists(_fileNameFullOld))
                    return;
                dataFileInputDoc.Load(_fileNameFullOld);

                XmlDocument dataFileOldDoc = new XmlDocument();
                // With XmlResolver set to null, any external resources that the old file
                // references are not fetched while it loads.
                dataFileOldDoc.XmlResolver = null;
                dataFileOldDoc.Load(dataFileInput);

                // Both documents are expected to hold Section elements directly under a Sections
                // root, each with a Dynamic attribute. Sections with Dynamic "0" are treated as
                // static cell lists, and all others as tables.
                XmlNodeList sectionsNew = dataFileInputDoc.SelectNodes("/Sections/Section");
                XmlNodeList sectionsOld = dataFileOldDoc.SelectNodes("/Sections/Section");

                // tanglendatafileNew is the number of rows inserted so far into the new document.
                // tanggthapan counts every block clone made by any section. Both are declared
                // outside the section loop and carry over from section to section.
                int tanglendatafileNew = 0;
                int tanggthapan = 0;
                // The sections are copied into a list first, because the dynamic branch inserts
                // cloned sections and removes the original. A live node list could skip or repeat
                // nodes under those changes.
                foreach (XmlNode section in sectionsNew.Cast<XmlNode>().ToList())
                {
                    // Static section: each cell of the new section's first child is filled from a
                    // pool made of the cells of every static old section.
                    if (section.Attributes["Dynamic"].Value == "0")
                    {
                        // lay tat ca data trong datafileold
                        List<XmlNode> _cellsOldUse = new List<XmlNode>();
                        // The pool is rebuilt for each static new section. It flattens every child
                        // of every static old section and then each cell under that child.
                        foreach (XmlNode sectionOld in sectionsOld)
                        {
                            if (sectionOld.Attributes["Dynamic"].Value == "0")
                            {
                                foreach (XmlNode _cells in sectionOld)
                                {
                                    foreach (XmlNode cell in _cells)
                                        _cellsOldUse.Add(cell);
                                }
                            }
                        }
                        // Only the first child of the new section is filled. Any other children of
                        // a static section keep their template values.
                        XmlNodeList cellsNew = section.ChildNodes[0].ChildNodes;
                        foreach (XmlNode cell in cellsNew)
                        {
                            // For form 30 with a "01_1_TTS" data file, cell B_15 is preset to
                            // "VB6". A matching old cell found below still overwrites it.
                            if (idTK == "30" && dataFileNew.IndexOf("01_1_TTS") > -1)
                            {
                                if(cell.Attributes["CellID"].Value== "B_15")
                                {
                                    cell.Attributes["Value"].Value = "VB6";
                                }
                            }
                            string CheckCellName = "";
                            string _cellNameBefore = "";
                            string _cellNameAfter = "";
                            _cellNameAfter = cell.Attributes["CellID"].Value;
                            //Neu khong co _ thi bo qua

                            if (_cellNameAfter.IndexOf("_") > -1)
                            {
                                // Computes the row the map is looked up with. Example: with CellID
                                // "C_20", DongThayDoi 0 and 4 rows already inserted, 16 is above a
                                // limit of 10, so the key is "C_16". With a limit of 18, the key
                                // stays "C_20". IDs without an underscore leave CheckCellName
                                // empty.
                                if (ConvertHelpers.ConvertToInt(_cellNameAfter.Split('_')[1]) + DongThayDoi - tanglendatafileNew > tanggioihanrow)
                                {
                                    CheckCellName = _cellNameAfter.Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(_cellNameAfter.Split('_')[1]) + DongThayDoi - tanglendatafileNew).ToString();
                                }
                                else
                                {
                                    CheckCellName = _cellNameAfter.Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(_cellNameAfter.Split('_')[1]) + DongThayDoi).ToString();
                                }

                            }
                            // Gan data cho cac truong tam thoi
                            dicCell.TryGetValue(CheckCellName, out _cellNameBefore);
                            // Neu trong check cell name mà tồn tại ở _cellnamebefore thì gan giá tri
                            if (!HTKKFormater.isNullString(_cellNameBefore))
                            {

                                // A mapped old ID is matched after both sides are adjusted.
                                // Example: DongThayDoi 2, no inserted rows, mapped "D_10": the
                                // target becomes "D_8", and the old cell "D_6" (6 + 2 = 8)
                                // matches. Only the first match is used.
                                for (int i = 0; i < _cellsOldUse.Count; i++)
                                {
                                    string _cname = _cellsOldUse[i].Attributes["CellID"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(_cellsOldUse[i].Attributes["CellID"].Value.ToString().Split('_')[1]) + DongThayDoi).ToString();
                                    string _cnamebf = _cellNameBefore.Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(_cellNameBefore.Split('_')[1]) - DongThayDoi + tanglendatafileNew).ToString();
                                    if (_cnamebf == _cname)
                                    {
                                        string cellnmae = _cellsOldUse[i].Attributes["Value"].Value;
                                        // For the "01_1_BC26_AC" file, a value containing "{" is
                                        // replaced by a lookup in CoQuanThueQuanLy. The key is the
                                        // text after the first "{", with every "}" removed.
                                        if (cellnmae.IndexOf("{") > -1 && dataFileNew == "01_1_BC26_AC")
                                        {
                                            string _diadiemconvert = cellnmae.Split('{')[1].Replace("}", "");
                                            cellnmae = HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy[_diadiemconvert];
                                        }

                                        // The text up to and including the first " - " is dropped
                                        // when " - " does not start the value, so "A - B" becomes
                                        // "B".
                                        if (cellnmae.IndexOf(" - ") > 0)
                                            cellnmae = cellnmae.Substring(cellnmae.IndexOf(" - ") + 3);
                                        // When the value splits on runs of nine spaces into more
                                        // than two parts, only the first part is kept. A value
                                        // with a single run of nine spaces (two parts) is left
                                        // whole.
                                        if (cellnmae.IndexOf("         ") > -1)
                                        {
                                            if (System.Text.RegularExpressions.Regex.Split(cellnmae, "         ").Length > 2)
                                            {
                                                cellnmae = System.Text.RegularExpressions.Regex.Split(cellnmae, "         ")[0];
                                            }
                                        }

                                        cell.Attributes["Value"].Value = cellnmae;
                                        break;
                                    }
                                }

                            }
                            // Nếu CheckCell trong _cellsOldUse thì set giá trị luôn
                            else
                            {
                                // Fallback for unmapped cells: the new cell's own ID must equal an
                                // old cell's column plus (row + DongThayDoi). The inserted-row
                                // shift is not applied here, and only the " - " prefix is
                                // stripped.
                                int t = 0;
                                for (; t < _cellsOldUse.Count; t++)
                                {
                                    string _cname = _cellsOldUse[t].Attributes["CellID"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(_cellsOldUse[t].Attributes["CellID"].Value.ToString().Split('_')[1]) + DongThayDoi).ToString();
                                    if (cell.Attributes["CellID"].Value == _cname)
                                    {
                                        string cellnmae = _cellsOldUse[t].Attributes["Value"].Value;
                                        if (cellnmae.IndexOf(" - ") > 0)
                                            cellnmae = cellnmae.Substring(cellnmae.IndexOf(" - ") + 3);
                                        cell.Attributes["Value"].Value = cellnmae;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // Dynamic section: its Location, RowInfo and Header children are found
                        // first. DataLocationTemplateRowStart defaults to 0 when it is missing.
                        string _cellNameAfter = "";
                        string cellnamebefore = "";
                        string scvctr = "";
                        XmlNode nodeRowInfo = null;
                        XmlNode nodeHeader = null;
                        int DataLocationTemplateRowStart = 0;
                        foreach (XmlNode childnode in section.ChildNodes)
                        {
                            if (childnode.Name == "Location")
                            {
                                foreach (XmlNode nodelocation in childnode.ChildNodes)
                                {
                                    if (nodelocation.Name == "DataLocationTemplateRowStart")
                                        DataLocationTemplateRowStart = ConvertHelpers.ConvertToInt(nodelocation.InnerText, 0);
                                }
                            }
                            if (childnode.Name == "RowInfo")
                                nodeRowInfo = childnode;
                            if (childnode.Name == "Header")
                                nodeHeader = childnode;
                        }
                        // The first header cell is used when a header exists. Otherwise the first
                        // RowInfo cell is used, and its CellID is treated as a bare column that
                        // gets a row appended below.
                        XmlNode FirstCell = null;
                        if (nodeHeader != null)
                        {
                            FirstCell = nodeHeader.FirstChild;
                        }
                        else
                            FirstCell = nodeRowInfo.FirstChild;
                        XmlNode selectFirstCell = null;
                        // Looks for the old section whose first child contains a matching cell ID.
                        // The outer loop does not stop at a match, so the last matching old
                        // section wins.
                        foreach (XmlNode sectionOld in sectionsOld)
                        {
                            XmlNode nodeRowInfoOld = null;
                            if (sectionOld.HasChildNodes) nodeRowInfoOld = sectionOld.FirstChild;

                            if (nodeRowInfoOld != null && nodeRowInfoOld.HasChildNodes)
                            {
                                foreach (XmlNode childnode in nodeRowInfoOld.ChildNodes)
                                {

                                    if (nodeHeader != null)
                                    {
                                        if (childnode.Attributes["CellID"].Value == FirstCell.Attributes["CellID"].Value)
                                        {
                                            selectFirstCell = nodeRowInfoOld.ParentNode;
                                            break;
                                        }

                                    }
                                    else
                                    {
                                        // Builds the full ID as column plus "_" plus
                                        // (DataLocationTemplateRowStart − DongThayDoi). Example:
                                        // column "B", row start 15 and offset 0 give "B_15".
                                        _cellNameAfter = FirstCell.Attributes["CellID"].Value.ToString() + "_" + (DataLocationTemplateRowStart - DongThayDoi).ToString();
                                        if (childnode.Attributes["CellID"].Value == _cellNameAfter)
                                        {
                                            selectFirstCell = nodeRowInfoOld.ParentNode;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        XmlNodeList nodeRowInfoOldSelet = null;
                        // When no old section matches, the template section is left as it is, and
                        // no rows are shifted for it.
                        if (selectFirstCell != null && selectFirstCell.HasChildNodes)
                            nodeRowInfoOldSelet = selectFirstCell.ChildNodes;
                        else
                            continue;

                        int soanypadatafileOld = 0;
                        List<XmlNode> nodeRowInfonew = new List<XmlNode>();
                        foreach (XmlNode datarowold in nodeRowInfoOldSelet)
                        {
                            // Decides, for each old row, whether to clone the whole template
                            // section as a new block. Example: a listed form with three rows whose
                            // last cell is "x" gets three clones, while an unlisted form with a
                            // header gets one clone per old row. tanggthapan grows with every
                            // clone.
                            if ((datarowold.LastChild.Attributes["Value"].Value == "x" && _sheetkhongnhan.IndexOf(idTK) > -1) || (datarowold.LastChild.Attributes["PageBreak"] != null && datarowold.LastChild.Attributes["PageBreak"].Value == "1" && _sheetkhongnhan.IndexOf(idTK) > -1) || (nodeHeader != null && _sheetkhongnhan.IndexOf(idTK) == -1))
                            {
                                tanggthapan++;

                                XmlNode cloneNode = section.Clone();

                                nodeRowInfonew.Add(cloneNode);
                            }
                        }
                        // A header section that gets no clones stops the conversion with an error
                        // line, so no output is written even for sections that were already
                        // filled.
                        if (nodeHeader != null && nodeRowInfonew.Count == 0)
                        {
                            listFileError += maTK.PadRight(50, ' ') + "Không có nhà máy thủy điện.";
                            return;
                        }


                        // Number of data rows written for this section, added up across all of its
                        // clones. It is also used as the row offset when old header cells are
                        // matched.
                        int tanggiadatafileOld = 0;
                        if (nodeRowInfonew.Count > 0)
                        {
                            // set cho cac vong lap khac
                            for (int j = 0; j < nodeRowInfonew.Count; j++)
                            {
                                // Points the working variables at clone j's own Location, RowInfo
                                // and Header, so that later writes go into the clone and not into
                                // the template.
                                foreach (XmlNode childnode in nodeRowInfonew[j].ChildNodes)
                                {
                                    if (childnode.Name == "Location")
                                    {
                                        foreach (XmlNode nodelocation in childnode.ChildNodes)
                                        {
                                            if (nodelocation.Name == "DataLocationTemplateRowStart")
                                                DataLocationTemplateRowStart = ConvertHelpers.ConvertToInt(nodelocation.InnerText, 0);
                                        }
                                    }
                                    if (childnode.Name == "RowInfo")
                                        nodeRowInfo = childnode;
                                    if (childnode.Name == "Header")
                                        nodeHeader = childnode;
                                }
                                int tanggmldhtruocdata = 0;
                                scvctr = "";
                                string _cellNameCompare = "";
                                // soanypadatafileOld is not reset between clones, so each clone
                                // only sees old rows whose first-cell row number is greater than
                                // the largest row already handled. In this way the clones take up
                                // the old rows in order. tanggioihanrow follows the last row
                                // handled.
                                foreach (XmlNode datarowold in nodeRowInfoOldSelet)
                                {
                                    _cellNameCompare = datarowold.FirstChild.Attributes["CellID"].Value.ToString().Split('_')[1];
                                    if (ConvertHelpers.ConvertToInt(_cellNameCompare) > soanypadatafileOld)
                                    {
                                        soanypadatafileOld = ConvertHelpers.ConvertToInt(_cellNameCompare);
                                        tanggioihanrow = soanypadatafileOld;
                                        // Header-like row (the same test as the clone test, or any
                                        // non-empty row for unlisted forms). Each such row adds to
                                        // tanggmldhtruocdata, and its values are copied into the
                                        // clone's header.
                                        if ((datarowold.LastChild.Attributes["Value"].Value == "x" && _sheetkhongnhan.IndexOf(idTK) > -1) || (datarowold.LastChild.Attributes["PageBreak"] != null && datarowold.LastChild.Attributes["PageBreak"].Value == "1" && _sheetkhongnhan.IndexOf(idTK) > -1) || (_sheetkhongnhan.IndexOf(idTK) == -1 && datarowold.HasChildNodes))
                                        {
                                            tanggmldhtruocdata++;
                                            foreach (XmlNode datacell in datarowold.ChildNodes)
                                            {
                                                // An old cell lands in a header cell when its column
                                                // plus (row + tanggiadatafileOld) equals the header
                                                // CellID. Example: old "C_9" with 2 rows already
                                                // written matches header "C_11".
                                                foreach (XmlNode celletnew in nodeHeader.ChildNodes)
                                                {
                                                    if ((datacell.Attributes["CellID"].Value.ToString().Split('_')[0] + "_" +
                                                        (ConvertHelpers.ConvertToInt(datacell.Attributes["CellID"].Value.ToString().Split('_')[1]) + tanggiadatafileOld).ToString()) == celletnew.Attributes["CellID"].Value.ToString())
                                                    {
                                                        string cellnmae = datacell.Attributes["Value"].Value;
                                                        if (cellnmae.IndexOf(" - ") > 0)
                                                            cellnmae = cellnmae.Substring(cellnmae.IndexOf(" - ") + 3);
                                                        if (cellnmae.IndexOf("         ") > -1)
                                                        {
                                                            if (System.Text.RegularExpressions.Regex.Split(cellnmae, "         ").Length > 2)
                                                            {
                                                                cellnmae = System.Text.RegularExpressions.Regex.Split(cellnmae, "         ")[0];
                                                            }
                                                        }
                                                        celletnew.Attributes["Value"].Value = cellnmae;
                                                    }

                                                }
                                            }

                                            // A second header-like row inside one clone marks the
                                            // start of the next block. This row's values go into
                                            // the next clone's header, and the loop breaks to move
                                            // on to that clone.
                                            if (tanggmldhtruocdata == 2)
                                            {
                                                if (j < nodeRowInfonew.Count - 1)
                                                {
                                                    // The next clone's four Location row starts are each
                                                    // moved down by 3 + tanggiadatafileOld +
                                                    // tanglendatafileNew. Example: 2 written rows and 4
                                                    // earlier rows turn a start of 20 into 29.
                                                    XmlNode prenextsection = nodeRowInfonew[j + 1];
                                                    XmlNode preNextDataLocationTemplateRowStart = null;
                                                    XmlNode preNextTableTemplateRowStart = null;
                                                    XmlNode preNextTableReportRowStart = null;
                                                    XmlNode preNextDataLocationReportRowStart = null;
                                                    XmlNode prenextHeader = null;
                                                    foreach (XmlNode childnode in prenextsection.ChildNodes)
                                                    {
                                                        if (childnode.Name == "Location")
                                                        {
                                                            foreach (XmlNode nodelocation in childnode.ChildNodes)
                                                            {
                                                                if (nodelocation.Name == "TableTemplateRowStart")
                                                                    preNextTableTemplateRowStart = nodelocation;
                                                                if (nodelocation.Name == "TableReportRowStart")
                                                                    preNextTableReportRowStart = nodelocation;
                                                                if (nodelocation.Name == "DataLocationTemplateRowStart")
                                                                    preNextDataLocationTemplateRowStart = nodelocation;
                                                                if (nodelocation.Name == "DataLocationReportRowStart")
                                                                    preNextDataLocationReportRowStart = nodelocation;
                                                            }
                                                        }
                                                        if (childnode.Name == "RowInfo")
                                                            nodeRowInfo = childnode;
                                                        if (childnode.Name == "Header")
                                                            prenextHeader = childnode;
                                                    }
                                                    // cập nhật vị trí
                                                    if (preNextTableTemplateRowStart != null)
                                                        preNextTableTemplateRowStart.InnerText = (3 + tanggiadatafileOld + tanglendatafileNew + ConvertHelpers.ConvertToInt(preNextTableTemplateRowStart.InnerText, 0)).ToString();
                                                    if (preNextTableReportRowStart != null)
                                                        preNextTableReportRowStart.InnerText = (3 + tanggiadatafileOld + tanglendatafileNew + ConvertHelpers.ConvertToInt(preNextTableReportRowStart.InnerText, 0)).ToString();
                                                    if (preNextDataLocationTemplateRowStart != null)
                                                        preNextDataLocationTemplateRowStart.InnerText = (3 + tanggiadatafileOld + tanglendatafileNew + ConvertHelpers.ConvertToInt(preNextDataLocationTemplateRowStart.InnerText, 0)).ToString();
                                                    if (preNextDataLocationReportRowStart != null)
                                                        preNextDataLocationReportRowStart.InnerText = (3 + tanggiadatafileOld + tanglendatafileNew + ConvertHelpers.ConvertToInt(preNextDataLocationReportRowStart.InnerText, 0)).ToString();

                                                    // Cập nhật lại Header ở vòng lặp tiếp theo
                                                    _cellNameAfter = "";
                                                    // The next clone's header cells are renamed to their
                                                    // column plus (its new DataLocationTemplateRowStart
                                                    // − 1), and then filled from this old row, using the
                                                    // same offset matching as above.
                                                    if (prenextHeader != null)
                                                    {
                                                        foreach (XmlNode headerCell in prenextHeader.ChildNodes)
                                                        {
                                                            _cellNameAfter = headerCell.Attributes["CellID"].Value.ToString().Split('_')[0];
                                                            headerCell.Attributes["CellID"].Value = _cellNameAfter + "_" + (ConvertHelpers.ConvertToInt(preNextDataLocationTemplateRowStart.InnerText, 0) - 1).ToString();
                                                        }
                                                        foreach (XmlNode datacell in datarowold.ChildNodes)
                                                        {
                                                            foreach (XmlNode headerCell in prenextHeader.ChildNodes)
                                                            {
                                                                if ((datacell.Attributes["CellID"].Value.ToString().Split('_')[0] + "_" +
                                                                        (ConvertHelpers.ConvertToInt(datacell.Attributes["CellID"].Value.ToString().Split('_')[1]) + tanggiadatafileOld).ToString()) == headerCell.Attributes["CellID"].Value.ToString())
                                                                {
                                                                    headerCell.Attributes["Value"].Value = datacell.Attributes["Value"].Value;
                                                                }
                                                            }

                                                        }
                                                    }


                                                    // The next clone's TableSTTLocation follows its
                                                    // header row (data start − 1).
                                                    // TableReportSTTLocation is set to
                                                    // TableReportRowStart + 1.
                                                    _cellNameAfter = prenextsection.Attributes["TableSTTLocation"].Value.ToString().Split('_')[0];
                                                    prenextsection.Attributes["TableSTTLocation"].Value = _cellNameAfter + "_" + (ConvertHelpers.ConvertToInt(preNextDataLocationTemplateRowStart.InnerText, 0) - 1).ToString();
                                                    _cellNameAfter = prenextsection.Attributes["TableReportSTTLocation"].Value.ToString().Split('_')[0];
                                                    prenextsection.Attributes["TableReportSTTLocation"].Value = _cellNameAfter + "_" + (int.Parse(preNextTableReportRowStart.InnerText) + 1).ToString();
                                                }
                                                // neu ban ghi dang dung o do day la ban ghi thu 2
                                                tanggmldhtruocdata = 0;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Data row: every cell value is joined with "###",
                                            // after the nine-space trimming but without the " - "
                                            // stripping. This section's written-row count goes up
                                            // by one.
                                            if (!(tanggmldhtruocdata == 2))
                                            {
                                                scvctr = "";
                                                int DataLocationTemplateRowStartdataOld = ConvertHelpers.ConvertToInt(datarowold.FirstChild.Attributes["CellID"].Value.Split('_')[1]);
                                                int dataLocationTemplateRowStartdataNew = ConvertHelpers.ConvertToInt(nodeHeader.FirstChild.Attributes["CellID"].Value.Split('_')[1]);
                                                foreach (XmlNode datacell in datarowold.ChildNodes)
                                                {
                                                    cellnamebefore = datacell.Attributes["Value"].Value;
                                                    if (cellnamebefore.IndexOf("         ") > -1)
                                                    {
                                                        if (System.Text.RegularExpressions.Regex.Split(cellnamebefore, "         ").Length > 2)
                                                        {
                                                            cellnamebefore = System.Text.RegularExpressions.Regex.Split(cellnamebefore, "         ")[0];
                                                        }
                                                    }
                                                    // Example: cells "a", "b", "c" give "a###b###c" once
                                                    // the trailing "###" is cut off below.
                                                    scvctr = scvctr + cellnamebefore + "###";
                                                }

                                                tanggiadatafileOld = tanggiadatafileOld + 1;
                                                scvctr = scvctr.Substring(0, scvctr.LastIndexOf("###"));
                                                // The clone's last child acts as a spare row. It
                                                // receives the joined text and is marked RowDisplay
                                                // "1", and then a copy of it is inserted after it,
                                                // so that a fresh last child is ready for the next
                                                // row.
                                                XmlNode nodebandau = nodeRowInfonew[j].LastChild;
                                                nodebandau.InnerText = scvctr;
                                                if (nodebandau.Attributes["RowDisplay"] != null)
                                                    nodebandau.Attributes["RowDisplay"].Value = "1";
                                                XmlNode ampleRowInfo = nodebandau.Clone();
                                                nodeRowInfonew[j].InsertAfter(ampleRowInfo, nodebandau);
                                            }
                                        }
                                    }
                                }
                                // Removes the spare row left after the final write. The test uses
                                // the section-wide count, not this clone's count.
                                if (tanggiadatafileOld > 0)
                                    nodeRowInfonew[j].RemoveChild(nodeRowInfonew[j].LastChild);
                            }
                            // Adds this section's growth to the running total. Example: with
                            // tanggthapan 2 and 5 written rows, 2·2 + 5 − 1 − 2 = 6 rows are
                            // added. Because tanggthapan is never reset, clones made by earlier
                            // sections also count here.
                            if (tanggthapan == 0)
                                tanglendatafileNew = tanglendatafileNew + tanggiadatafileOld - 1;
                            else
                                tanglendatafileNew = tanglendatafileNew + (tanggthapan * 2 + tanggiadatafileOld - 1 - 2);

                            // Moves every Header or Cells cell in the document whose row is
                            // greater than DataLocationTemplateRowStart − tanglendatafileNew down
                            // by tanglendatafileNew. DataLocationTemplateRowStart here holds the
                            // last clone's value. CellID2 must exist on every moved cell, while
                            // the other reference attributes are optional.
                            foreach (XmlNode fileold in section.ParentNode.ChildNodes)
                            {
                                foreach (XmlNode childnodes in fileold.ChildNodes)
                                {
                                    if (childnodes.Name == "Header" || childnodes.Name == "Cells")
                                    {
                                        foreach (XmlNode cell in childnodes.ChildNodes)
                                        {
                                            _cellNameAfter = cell.Attributes["CellID"].Value.ToString().Split('_')[1];
                                            if (DataLocationTemplateRowStart - tanglendatafileNew < ConvertHelpers.ConvertToInt(_cellNameAfter))
                                            {
                                                cell.Attributes["CellID"].Value = cell.Attributes["CellID"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["CellID"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                cell.Attributes["CellID2"].Value = cell.Attributes["CellID2"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["CellID2"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                if (cell.Attributes["CellID3"] != null)
                                                    cell.Attributes["CellID3"].Value = cell.Attributes["CellID3"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["CellID3"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                if (cell.Attributes["ChildCell"] != null)
                                                    cell.Attributes["ChildCell"].Value = cell.Attributes["ChildCell"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["ChildCell"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                if (cell.Attributes["SelectedValue"] != null)
                                                    cell.Attributes["SelectedValue"].Value = cell.Attributes["SelectedValue"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["SelectedValue"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                if (cell.Attributes["ParentCell"] != null)
                                                    cell.Attributes["ParentCell"].Value = cell.Attributes["ParentCell"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["ParentCell"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                // For header cells, the section's TableSTTLocation
                                                // and TableReportSTTLocation are moved too. This
                                                // runs inside the cell loop, once per moved header
                                                // cell. The report location reuses the column prefix
                                                // of TableSTTLocation, or an empty prefix when that
                                                // attribute is absent.
                                                if (childnodes.Name == "Header")
                                                {
                                                    _cellNameAfter = "";
                                                    if (fileold.Attributes["TableSTTLocation"] != null)
                                                    {
                                                        _cellNameAfter = fileold.Attributes["TableSTTLocation"].Value.ToString().Split('_')[0];
                                                        fileold.Attributes["TableSTTLocation"].Value = _cellNameAfter + "_" + (ConvertHelpers.ConvertToInt(fileold.Attributes["TableSTTLocation"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    }

                                                    if (fileold.Attributes["TableReportSTTLocation"] != null)
                                                        fileold.Attributes["TableReportSTTLocation"].Value = _cellNameAfter + "_" + (int.Parse(fileold.Attributes["TableReportSTTLocation"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Inserting the clones after the template section from the last to the
                            // first leaves them in clone order. The template section is then
                            // removed, so only the filled blocks remain.
                            for (int j = nodeRowInfonew.Count - 1; j >= 0; j--)
                            {
                                section.ParentNode.InsertAfter(nodeRowInfonew[j], section);
                            }
                            // Xoa node bandau
                            section.ParentNode.RemoveChild(section);
                        }
                        else
                        {

                            // For a flat table, the added rows equal the old row count minus 1,
                            // because the template already holds one row. Example: 5 old rows add
                            // 4. Earlier totals are kept aside and added back after shifting.
                            int tanglentruoc = tanglendatafileNew;
                            tanglendatafileNew = nodeRowInfoOldSelet.Count - 1;

                            // Raises the row limit to the row just before this table's shifted
                            // area. Example: with a data start of 30 and 5 old rows (4 added), the
                            // limit becomes at least 26.
                            if (tanggioihanrow < DataLocationTemplateRowStart - tanglendatafileNew)
                                tanggioihanrow = DataLocationTemplateRowStart - tanglendatafileNew;
                            foreach (XmlNode datarowold in nodeRowInfoOldSelet)
                            {
                                scvctr = "";
                                // The section's second child lists the table columns. Each output
                                // row gets exactly one "###" field per column, in column order,
                                // whatever order the old cells are in.
                                XmlNodeList TableCellLocationRowDatas = section.ChildNodes[1].ChildNodes;
                                if (TableCellLocationRowDatas != null)
                                {
                                    foreach (XmlNode dataLocation in TableCellLocationRowDatas)
                                    {
                                        bool timthaycot = false;
                                        foreach (XmlNode datacell in datarowold)
                                        {
                                            // An old cell belongs to a column when the text before
                                            // its first underscore equals the column's CellID.
                                            // Only the first such cell is used, and old cells
                                            // whose ID does not contain an underscore after its
                                            // first character are never used.
                                            if (dataLocation.Attributes["CellID"] != null && datacell.Attributes["CellID"] != null && datacell.Attributes["CellID"].Value.IndexOf("_") > 0)
                                            {
                                                if (dataLocation.Attributes["CellID"].Value == datacell.Attributes["CellID"].Value.Split('_')[0])
                                                {
                                                    cellnamebefore = datacell.Attributes["Value"].Value;
                                                    if (cellnamebefore.IndexOf(" - ") > 0)
                                                        cellnamebefore = cellnamebefore.Substring(cellnamebefore.IndexOf(" - ") + 3);
                                                    if (cellnamebefore.IndexOf("         ") > -1)
                                                    {
                                                        if (System.Text.RegularExpressions.Regex.Split(cellnamebefore, "         ").Length > 2)
                                                        {
                                                            cellnamebefore = System.Text.RegularExpressions.Regex.Split(cellnamebefore, "         ")[0];
                                                        }
                                                    }
                                                    // "###" is removed from the value itself so that it
                                                    // cannot add extra fields to the joined row.
                                                    scvctr = scvctr + cellnamebefore.Replace("###", "") + "###";
                                                    timthaycot = true;
                                                    break;
                                                }

                                            }
                                        }
                                        // A column with no old cell takes the column's own Value
                                        // attribute, or an empty field if it has none. Example:
                                        // columns A, B and C with old cells A="x" and C="y", and
                                        // B's Value "0", give "x###0###y".
                                        if (!timthaycot)
                                        {
                                            if (dataLocation.Attributes["Value"] != null)
                                            {
                                                cellnamebefore = dataLocation.Attributes["Value"].Value;
                                                if (cellnamebefore.IndexOf("         ") > -1)
                                                {
                                                    if (System.Text.RegularExpressions.Regex.Split(cellnamebefore, "         ").Length > 2)
                                                    {
                                                        cellnamebefore = System.Text.RegularExpressions.Regex.Split(cellnamebefore, "         ")[0];
                                                    }
                                                }
                                                scvctr = scvctr + cellnamebefore.Replace("###", "") + "###";
                                            }
                                            else
                                                scvctr += "###";
                                        }
                                    }
                                    // Cuts the trailing separator. The finished row is written
                                    // into the section's last child, and a copy is appended to
                                    // serve as the next spare row.
                                    scvctr = scvctr.Substring(0, scvctr.LastIndexOf("###"));

                                    XmlNode nodebandau = section.LastChild;
                                    nodebandau.InnerText = scvctr;
                                    XmlNode ampleRowInfo = nodebandau.Clone();
                                    section.InsertAfter(ampleRowInfo, nodebandau);
                                }
                            }

                            // Removes the spare row left after the last old row. The table then
                            // holds one row per old row.
                            section.RemoveChild(section.LastChild);



                            // Shifts the document below this table. Every positive numeric
                            // Location entry is moved by this table's growth, but only in sections
                            // whose DataLocationTemplateRowStart lies below this one's.
                            foreach (XmlNode fileold in section.ParentNode.ChildNodes)
                            {
                                foreach (XmlNode childnodes in fileold.ChildNodes)
                                {
                                    if (childnodes.Name == "Location")
                                        if (childnodes.SelectNodes("DataLocationTemplateRowStart")[0] != null && ConvertHelpers.ConvertToInt(childnodes.SelectNodes("DataLocationTemplateRowStart")[0].InnerText, 0) > DataLocationTemplateRowStart)
                                        {
                                            foreach (XmlNode nodelocation in childnodes.ChildNodes)
                                            {
                                                // Entries that are not positive numbers are left as
                                                // they are.
                                                if (ConvertHelpers.ConvertToInt(nodelocation.InnerXml) > 0)
                                                    nodelocation.InnerXml = (ConvertHelpers.ConvertToInt(nodelocation.InnerXml) + tanglendatafileNew).ToString();
                                            }
                                        }
                                    if (childnodes.Name == "Header" || childnodes.Name == "Cells")
                                    {
                                        foreach (XmlNode cell in childnodes.ChildNodes)
                                        {
                                            if (cell.Attributes["CellID"] != null && cell.Attributes["CellID"].Value.IndexOf("_") > -1)
                                            {
                                                _cellNameAfter = cell.Attributes["CellID"].Value.ToString().Split('_')[1];
                                                // Only cells whose row is greater than the table's
                                                // data start are moved. Earlier growth was already
                                                // applied to these IDs when earlier sections were
                                                // processed, so only this table's added rows are
                                                // added here.
                                                if (DataLocationTemplateRowStart < ConvertHelpers.ConvertToInt(_cellNameAfter))
                                                {
                                                    if (cell.Attributes["CellID"] != null && cell.Attributes["CellID"].Value.IndexOf("_") > -1)
                                                        cell.Attributes["CellID"].Value = cell.Attributes["CellID"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["CellID"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    if (cell.Attributes["CellID2"] != null && cell.Attributes["CellID2"].Value.IndexOf("_") > -1)
                                                        cell.Attributes["CellID2"].Value = cell.Attributes["CellID2"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["CellID2"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    if (cell.Attributes["CellID3"] != null)
                                                        cell.Attributes["CellID3"].Value = cell.Attributes["CellID3"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["CellID3"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    if (cell.Attributes["ChildCell"] != null)
                                                        cell.Attributes["ChildCell"].Value = cell.Attributes["ChildCell"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["ChildCell"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    if (cell.Attributes["SelectedValue"] != null)
                                                        cell.Attributes["SelectedValue"].Value = cell.Attributes["SelectedValue"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["SelectedValue"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    if (cell.Attributes["ParentCell"] != null)
                                                        cell.Attributes["ParentCell"].Value = cell.Attributes["ParentCell"].Value.ToString().Split('_')[0] + "_" + (ConvertHelpers.ConvertToInt(cell.Attributes["ParentCell"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();

                                                    // In this branch a header section must carry both
                                                    // TableSTTLocation and TableReportSTTLocation. They
                                                    // are moved once per moved header cell.
                                                    if (childnodes.Name == "Header")
                                                    {
                                                        _cellNameAfter = fileold.Attributes["TableSTTLocation"].Value.ToString().Split('_')[0];
                                                        fileold.Attributes["TableSTTLocation"].Value = _cellNameAfter + "_" + (ConvertHelpers.ConvertToInt(fileold.Attributes["TableSTTLocation"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                        fileold.Attributes["TableReportSTTLocation"].Value = _cellNameAfter + "_" + (int.Parse(fileold.Attributes["TableReportSTTLocation"].Value.ToString().Split('_')[1]) + tanglendatafileNew).ToString();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Puts the earlier sections' growth back on top of this table's
                            // growth, so later sections see the full running total.
                            tanglendatafileNew += tanglentruoc;
                        }
                    }
                }
                // Stamps the root with the running application version before the file is saved.
                dataFileInputDoc.DocumentElement.SetAttribute("Version", WinSettings.VersionApp);
                // Output name: the source name with dataFileOld replaced by dataFileNew, followed
                // by "_" and the dot-free version. Example: "AB_X1" with old "AB", new "CD" and
                // version "200" becomes "CD_X1_200.xml".
                fileName = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + fileName.Replace(dataFileOld, dataFileNew) + "_" + versionXML.Replace(".", "") + ".xml";
                // The ID lists are matched as substrings. For the first group, the name is reduced
                // to just the data file name and version, which drops whatever followed it in the
                // source name.
                if ("66;10;67;18;09;65;68;13;14;62;38".IndexOf(idTK) > -1 || idTK == "35" || idTK == "60" || idTK == "61")
                {
                    if ("66;67;09;10;60;61;G2;".IndexOf(idTK) > -1)
                    {
                        fileName = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + dataFileNew + "_" + versionXML.Replace(".", "") + ".xml";
                    }
                    else
                    {
                        string _FileNameNew = fileName.Substring(fileName.IndexOf(dataFileNew));
                        _FileNameNew = _FileNameNew.Replace(dataFileNew + "_", "");
                        // For the other IDs, the text after "dataFileNew_" (which includes the
                        // version and ".xml") loses a leading "T", or otherwise gets a "Q" in
                        // front. Example: "CD_3_200.xml" becomes "CD_Q3_200.xml".
                        if (_FileNameNew.StartsWith("T"))
                        {
                            fileName = fileName.Replace(_FileNameNew, _FileNameNew.Substring(1));
                        }
                        else
                        {
                            fileName = fileName.Replace(_FileNameNew, "Q" + _FileNameNew);
                        }
                    }
                }
                // For form 63, a final name longer than 27 characters gets "CSM_" inserted after
                // its first 13 characters, and at most 16 further characters are kept. Example:
                // for a 33-character name, characters 29–32 are dropped.
                if (idTK == "63")
                {
                    string _FileNameNew = fileName.Split('\\')[fileName.Split('\\').Length - 1];
                    if (_FileNameNew.Length > 27)
                    {
                        string _FileNameConver = _FileNameNew.Substring(0, 13) + "CSM_" + _FileNameNew.Substring(13, Math.Min(16, _FileNameNew.Length - 13));
                        fileName = fileName.Replace(_FileNameNew, _FileNameConver);
                    }
                }

                // These IDs, and the "X1" menu, override all the naming above. The name is built
                // from the full source name maTK, with "dataFileOld_" replaced by "dataFileNew_Q".
                if ("A1,H1,A3,H3,A8,H8,A9,H9".Contains(idTK) || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                {
                    fileName = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + maTK.Replace(dataFileOld + "_", dataFileNew + "_Q") + "_" + versionXML.Replace(".", "") + ".xml";
                }
                // Writes the filled template as indented UTF-8, replacing any existing file with
                // the same name.
                using (XmlTextWriter writer = new XmlTextWriter(fileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    dataFileInputDoc.Save(writer);
                }
            }
            catch (Exception ex)
            {
                // Any exception during resolution, filling or saving adds one generic error line
                // for this file and is logged with the source path. No partial output is written
                // unless saving itself had already started.
                listFileError += maTK.PadRight(50, ' ') + "Lỗi chuyển đổi.";
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + pathDataFileOld);
            }
        }

    }
}
