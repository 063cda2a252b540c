using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class WinFnProcess
    {
        /// <summary>
        /// Trả về các sheet đã kê khai: the sheets of the chosen form (WinSettings.xmlMenuNode) to
        /// work on for the period, by sheet name. The declaration itself always is. When the form
        /// lets the user choose its appendices (isPhuLuc), an appendix is added only when its data
        /// file for this period was saved before, under the name the save gives it
        /// (GetFileNameBySheet; strFileNameExtend is the period suffix the dialog keeps). Without
        /// the choice every sheet is worked on.
        /// </summary>
        public static Dictionary<string, int> GetPhuLucDaKeKhai(bool isPhuLuc, string strFileNameExtend)
        {
            Dictionary<string, int> dicSheet = new Dictionary<string, int>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(WinSettings.xmlMenuNode.OuterXml);
                XmlNodeList sheetNodes = xmlDoc.GetElementsByTagName("Sheet");
                string folder = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\";
                for (int i = 0; i < sheetNodes.Count; i++)
                {
                    string sheetName = sheetNodes[i].Attributes["SheetName"].Value;
                    if (dicSheet.ContainsKey(sheetName)) continue;
                    if (i == 0 || !isPhuLuc)
                    {
                        dicSheet.Add(sheetName, 1);
                        continue;
                    }
                    string dataFile = sheetNodes[i].Attributes["DataFile"] == null ? "" : sheetNodes[i].Attributes["DataFile"].Value;
                    if (!string.IsNullOrEmpty(dataFile) && File.Exists(WinDoWorkEvent.GetFileNameBySheet(WinSettings.TTPeriodInfo, dataFile, folder, WinSettings.ToKhaiInfo.VersionXML)))
                        dicSheet.Add(sheetName, 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return dicSheet;
        }
    }
}
