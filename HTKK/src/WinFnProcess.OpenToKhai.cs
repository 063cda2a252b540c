using System;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinFnProcess
    {
        /// <summary>
        /// Mở tờ khai: opens the declaration of the form picked in the menu for the period the
        /// dialog filled in. With the appendix list shown (isPhuLuc), its row i ticks the Sheet
        /// element i + 1 of the form (the declaration itself is always worked on). The form's
        /// sheet infos are read (GetToKhaiInfo), its business class is created by the name
        /// Menu@ClassName gives, and a new declaration window shows the layout bound to them in
        /// the main window. Errors are logged.
        /// </summary>
        public static void OpenToKhai(frmHTKKPeriod frmPeriod, SheetView sViewPhuLuc, bool isPhuLuc, HTKKPeriodInfo periodInfo)
        {
            try
            {
                if (isPhuLuc && sViewPhuLuc != null)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(WinSettings.xmlMenuNode.OuterXml);
                    XmlNodeList sheetNodes = xmlDoc.GetElementsByTagName("Sheet");
                    for (int i = 1; i < sheetNodes.Count && i - 1 < sViewPhuLuc.RowCount; i++)
                    {
                        string sheetName = sheetNodes[i].Attributes["SheetName"].Value;
                        if (!ConvertHelpers.ConvertToBool(sViewPhuLuc.Cells[i - 1, 0].Value))
                            WinSettings.DicSheet.Remove(sheetName);
                        else if (!WinSettings.DicSheet.ContainsKey(sheetName))
                            WinSettings.DicSheet.Add(sheetName, 1);
                    }
                }

                WinSettings.isReadDataXML = false;
                WinSettings.ToKhaiInfo = GetToKhaiInfo(WinSettings.xmlMenuNode, periodInfo);
                BindToKhaiInfoToTTinChung();
                XmlAttribute className = WinSettings.xmlMenuNode.Attributes["ClassName"];
                WinSettings.InstanceClass = WinDoWorkEvent.GetInstance(className == null ? "" : className.Value);

                frmWinToKhai frmToKhai = new frmWinToKhai();
                WinSettings.myWinToKhai = frmToKhai;
                frmToKhai.DisplayToKhai();
                FormProcess.AddControl(frmToKhai, WinSettings.myHTKKSystems.panelMain);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
