using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using TAX.HTKK.Utilities.Entity;
using Xunit;

namespace HTKK.Tests
{
    // The tools of the program: back up and restore the data, convert old data, sign an export.
    // They change the working folder, so they share its collection.
    [Collection("WorkingFolder")]
    public class ToolsTests
    {
        private const string Mst = "0101234567";
        private static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        /// <summary>An install root in a temp folder with the shipped menu and templates; the working folder is its Project folder.</summary>
        private static string MakeInstall(string name)
        {
            string root = Path.Combine(Path.GetTempPath(), name);
            if (Directory.Exists(root)) Directory.Delete(root, true);
            foreach (string part in new[] { "Project", "InterfaceTemplates" })
                Copy(Path.Combine(Repo, "002_HTKK", part), Path.Combine(root, part));
            Directory.CreateDirectory(Path.Combine(root, "DataFiles", Mst));
            Environment.CurrentDirectory = Path.Combine(root, "Project");
            WinSettings.HTKKHeaderInfo = new HTKKHeaderInfo { mst = Mst };
            return root;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>
        /// Runs the action; each window it opens is handed to answer (which closes it), in order.
        /// Returns the windows' titles.
        /// </summary>
        private static List<Form> WithDialogs(Action action, Action<Form> answer)
        {
            var seen = new List<Form>();
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Visible || seen.Contains(form)) continue;
                        seen.Add(form);
                        answer(form);
                        return;
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }

        [Fact]
        public void DataFolderIsBackedUpAndRestored()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                string root = MakeInstall("htkk_tools_backup");
                string dataFile = Path.Combine(root, "DataFiles", Mst, "02_TNDN_Q012024_250.xml");
                File.WriteAllText(dataFile, "<Sections Version=\"1\"/>");
                string zip = Path.Combine(root, "backup.zip");

                WithDialogs(() => WinDoWorkEvent.WinDoWorkBackup(zip), f => f.Close());
                File.WriteAllText(dataFile, "<Sections Version=\"2\"/>");
                WithDialogs(() => WinDoWorkEvent.WinDoWorkRestore(zip), f => f.Close());

                Assert.Equal("<Sections Version=\"1\"/>", File.ReadAllText(dataFile));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void OldDataFileIsConvertedToTheCurrentTemplate()
        {
            string cwd = Environment.CurrentDirectory;
            try
            {
                string root = MakeInstall("htkk_tools_convert");
                WinSettings.xmlDocMenu = new XmlDataDocument();
                WinSettings.xmlDocMenu.Load("Menu.xml");
                WinSettings.VersionApp = "1.0.0";
                // The old 02/TNDN kept ct28 at AW_60; ct29 (AW_65) is where it was.
                File.WriteAllText("ConverDataFile.xml", "<Root><Map DataFileOld=\"02_TNDN\" DataFile=\"02_TNDN\" CELL_NEW=\"AW_64\" CELL_OLD=\"AW_60\"/></Root>");
                string zip = Path.Combine(root, "old.zip");
                using (ZipFile old = new ZipFile())
                {
                    old.AddEntry(Mst + "/02_TNDN_Q012024.xml", "<Sections><Section Dynamic=\"0\"><Cells>"
                        + "<Cell CellID=\"AW_60\" Value=\"125000000\"/><Cell CellID=\"AW_65\" Value=\"4730000\"/></Cells></Section></Sections>");
                    old.Save(zip);
                }

                List<Form> shown = WithDialogs(() => WinDoWorkEvent.WinDoWorkConvert(zip), f => f.Close());

                XmlDocument converted = new XmlDocument();
                converted.Load(Path.Combine(root, "DataFiles", Mst, "02_TNDN_Q012024_250.xml"));
                Assert.Equal("125000000", converted.SelectSingleNode("//Cell[@CellID='AW_64']/@Value").Value);
                Assert.Equal("4730000", converted.SelectSingleNode("//Cell[@CellID='AW_65']/@Value").Value);
                Assert.Equal("1.0.0", converted.DocumentElement.GetAttribute("Version"));
                Assert.Single(shown);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
