using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace HTKK.Tests
{
    /// <summary>
    /// An install of the shipped data in a temp folder, laid out as the build lays out out/: the
    /// working folder Project beside InterfaceTemplates, InterfaceIni and ReportTemplates, and,
    /// when a tax code is given, the taxpayer's folder under DataFiles with its HEADER.xml (the tax
    /// code and the cells given). The working folder becomes its Project folder and the program is
    /// set up as Main sets it up. Returns the install root.
    /// </summary>
    internal static class TestInstall
    {
        public static readonly string Repo = FindRepo();

        public static string Make(string name, string mst = null, string headerCells = "")
        {
            string root = Path.Combine(Path.GetTempPath(), name);
            if (Directory.Exists(root)) Directory.Delete(root, true);
            foreach (string part in new[] { "Project", "InterfaceTemplates", "InterfaceIni", "ReportTemplates" })
                Copy(Path.Combine(Repo, "HTKK", part), Path.Combine(root, part));
            if (mst != null)
            {
                Directory.CreateDirectory(Path.Combine(root, "DataFiles", mst));
                File.WriteAllText(Path.Combine(root, "DataFiles", mst, "HEADER.xml"), "<Sections><Section Dynamic=\"0\"><Cells>"
                    + "<Cell PropertyInfo=\"mst\" Value=\"" + mst + "\"/>" + headerCells + "</Cells></Section></Sections>");
            }
            // Mono's file dialogs fall back to the desktop when their last folder is gone, and refuse
            // every file while the folder they show does not exist.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            Environment.CurrentDirectory = Path.Combine(root, "Project");
            Program.Init();
            return root;
        }

        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>Every item of a menu, the items under it after each.</summary>
        public static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripItemCollection items)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                yield return item;
                foreach (ToolStripMenuItem child in MenuItems(item.DropDownItems)) yield return child;
            }
        }

        private static string FindRepo()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "HTKK.sln"))) repo = Path.GetDirectoryName(repo);
            return repo;
        }

        /// <summary>
        /// The program sets its catalogue folder (Program.Init) before any catalogue is read, and the
        /// place-name catalogues are read once; a test may read them before any install is made, so
        /// the folder starts at the shipped catalogues when the tests load.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SetCatalogueFolder()
        {
            TAX.HTKK.Utilities.Core.HTKKConfig.INTERFACE_INI = Path.Combine(Repo, "HTKK", "InterfaceIni");
        }
    }
}

namespace System.Runtime.CompilerServices
{
    // net48 lacks the attribute; the compiler only needs its name.
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
