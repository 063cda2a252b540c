using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Implement;

namespace HTKK
{
    /// <summary>
    /// The start of HTKK.exe: the working folder is the exe's folder (Project), the program's
    /// state is set up from Menu.xml and the taxpayer's folder, then the main window runs.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The code writes and reads dates as "dd/MM/yyyy", whose "/" is the culture's date
            // separator: it is a slash, whatever the machine's regional settings.
            CultureInfo culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            culture.DateTimeFormat.DateSeparator = "/";
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = culture;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Init();
            Application.Run(new frmHTKKSystems());
        }

        /// <summary>
        /// Sets up WinSettings in the working folder: the info objects, the version, Menu.xml and
        /// the taxpayer (the HEADER.xml of the first folder under DataFiles that has one), whose saved
        /// data then goes through the start-up conversions.
        /// </summary>
        public static void Init()
        {
            // HTKKConfig's folders beside the working folder, made absolute: Mono takes the code's
            // "\" separators (MONO_IOMAP) in a created folder only when its path is absolute.
            HTKKConfig.DATAFILES = Path.GetFullPath(Path.Combine("..", "DataFiles"));
            HTKKConfig.INTERFACE_INI = Path.GetFullPath(Path.Combine("..", "InterfaceIni"));
            HTKKConfig.INTERFACE_TEMPLATES = Path.GetFullPath(Path.Combine("..", "InterfaceTemplates"));
            HTKKConfig.REPORT_TEMPLATES = Path.GetFullPath(Path.Combine("..", "ReportTemplates"));
            HTKKConfig.XMLSCHEMA = Path.Combine(HTKKConfig.INTERFACE_TEMPLATES, "xsd");
            HTKKConfig.LOGPATH = Path.GetFullPath(Path.Combine("..", "Log"));
            HTKKConfig.PATH_TEMP = Path.GetFullPath(Path.Combine("..", "Temp"));
            WinSettings.TTPeriodInfo = new HTKKPeriodInfo();
            WinSettings.ToKhaiInfo = new HTKKCMCToKhaiInfo();
            WinSettings.TTinChung = new HTKKCMCTTinChungInfo();
            WinSettings.HTKKHeaderInfo = new HTKKHeaderInfo();
            WinSettings.DicSheet = new Dictionary<string, int>();
            WinSettings.VersionApp = HTKKConfig.VERSION;
            WinSettings.xmlDocMenu = new XmlDataDocument();
            WinSettings.xmlDocMenu.Load("Menu.xml");

            if (Directory.Exists(HTKKConfig.DATAFILES))
            {
                foreach (string folder in Directory.GetDirectories(HTKKConfig.DATAFILES))
                {
                    if (File.Exists(Path.Combine(folder, "HEADER.xml")))
                    {
                        SetTaxpayer(Path.GetFileName(folder));
                        // The start-up conversions of the taxpayer's saved data.
                        WinFnProcess.RenameDatafileIfError();
                        WinFnProcess.ConvertDataCommon();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the taxpayer of this tax code the current one: DataFiles\&lt;mst&gt;\HEADER.xml
        /// into WinSettings.HTKKHeaderInfo.
        /// </summary>
        public static void SetTaxpayer(string mst)
        {
            HTKKHeaderInfo info = new HTKKHeaderInfo();
            new HTKKHeaderImpl().SetPropertyHeader(ref info, mst);
            if (info != null) WinSettings.HTKKHeaderInfo = info;
        }
    }
}
