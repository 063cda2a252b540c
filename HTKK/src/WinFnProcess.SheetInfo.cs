using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinFnProcess
    {
        /// <summary>
        /// The sheet of Sheet element idx of the form: its settings from the element, its data
        /// template InterfaceTemplateXml + DataFile + "_" + version without dots + ".xml", then,
        /// unless only the template is wanted, the data file saved for the period in the
        /// taxpayer's folder (GetFileNameBySheet) in its place, when there is one. Errors are
        /// logged and the sheet read so far is returned.
        /// </summary>
        public static HTKKCMCSheetInfo GetHTKKSheetInfo(HTKKCMCToKhaiInfo toKhaiInfo, XmlNodeList sheetNodes, int idx, bool getTemplate, HTKKPeriodInfo periodInfo)
        {
            HTKKCMCSheetInfo sInfo = new HTKKCMCSheetInfo();
            try
            {
                XmlNode sheetNode = sheetNodes[idx];
                sInfo.SheetIndex = idx;
                sInfo.SheetName = GetSheetAttribute(sheetNode, "SheetName");
                sInfo.SheetID = GetSheetAttribute(sheetNode, "SheetID");
                sInfo.DataFile = GetSheetAttribute(sheetNode, "DataFile");
                sInfo.Active = GetSheetAttribute(sheetNode, "Active");
                sInfo.XMLnode = GetSheetAttribute(sheetNode, "XMLnode");
                sInfo.RowTTDLT = GetSheetAttribute(sheetNode, "RowTTDLT");
                sInfo.TaiDuLieuLon = GetSheetAttribute(sheetNode, "TaiDuLieuLon");
                sInfo.TaiDuLieuRatLon = GetSheetAttribute(sheetNode, "TaiDuLieuRatLon");

                // The taxpayer form (menu 100_1) has an unversioned template and one saved file per
                // tax code, as WinDoWorkSheetSave writes it.
                bool isHeader = toKhaiInfo.MenuID == "100_1";
                sInfo.GetDetailSheetInfo(toKhaiInfo.InterfaceTemplateXml + sInfo.DataFile + (isHeader ? "" : "_" + toKhaiInfo.VersionXML.Replace(".", "")) + ".xml");
                if (!getTemplate)
                {
                    string dataFile = isHeader ? HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\" + sInfo.DataFile + ".xml"
                        : WinDoWorkEvent.GetFileNameBySheet(periodInfo, sInfo.DataFile, HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\", toKhaiInfo.VersionXML);
                    // A supplementary ("bs<n>_") or replacing ("tt<n>_") filing with no file of its own
                    // yet starts from the filing before it, as GetDataFromDatafileLarge reads it.
                    if (!File.Exists(dataFile) && (periodInfo.LoaiToKhai == "B" || periodInfo.LoaiToKhai == "T"))
                    {
                        string prefix = periodInfo.LoaiToKhai == "B" ? "bs" : "tt";
                        Match lan = Regex.Match(dataFile, prefix + "[^_]*_");
                        int soLan = lan.Success ? ConvertHelpers.ConvertToInt(GeneralFunctions.GetNumberInString(lan.Value), 0) : 0;
                        if (soLan > 0) dataFile = dataFile.Replace(lan.Value, soLan == 1 ? "" : prefix + (soLan - 1) + "_");
                    }
                    if (File.Exists(dataFile))
                    {
                        // The saved file is the template filled in, so its cells and tables
                        // replace the template's.
                        HTKKCMCSheetInfo dataInfo = new HTKKCMCSheetInfo();
                        dataInfo.GetDetailSheetInfo(dataFile);
                        sInfo.StaticCells = dataInfo.StaticCells;
                        sInfo.Tables = dataInfo.Tables;
                        sInfo.IsReadDataFile = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return sInfo;
        }

        /// <summary>
        /// The static cell at spreadsheet row and column (0-based), or null.
        /// </summary>
        public static HTKKCMCCellInfo GetStaticCell(int row, int col, List<HTKKCMCCellInfo> staticCells)
        {
            return staticCells.Find(cell => cell.CellTemplate != null && cell.CellTemplate.RowIndex - 1 == row && cell.CellTemplate.ColIndex - 1 == col);
        }

        private static string GetSheetAttribute(XmlNode sheetNode, string name)
        {
            return sheetNode.Attributes[name] == null ? "" : sheetNode.Attributes[name].Value;
        }
    }
}
