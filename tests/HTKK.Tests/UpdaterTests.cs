/*
 * Tests the updater end to end: a local Server on a free loopback port serves release 1.0.96 from
 * a temporary folder, and Install builds a 1.0.95 install next to it. Two tests start the updater
 * under Mono and poll the files it writes. Two call CurrVersionMgt, GetVerFilesClient and Rollback
 * directly through Download, in the order the form uses them. StartServer must run before
 * Install(server.Url), because server is null until then. Dispose stops the server and deletes the
 * work folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client_VersionUpdate;
using FileTransfer;
using UpdateServer;
using Xunit;

namespace HTKK.Tests
{
    /// <summary>
    /// The updater (Client_VersionUpdate.exe) against the update server's stand-in: the whole program
    /// run as a child process on an install of version 1.0.95, or its classes called as the form calls them.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// OldExe and NewExe differ only in their bytes, so comparing a file's content shows which
        /// version is on disk.
        /// </summary>
        private static readonly byte[] OldExe = { 1, 0, 95 };
        private static readonly byte[] NewExe = { 1, 0, 96 };
        /// <summary>
        /// Each byte is (i * 7) mod 256; for example, i = 40 gives 280, which is stored as 24.
        /// </summary>
        private static readonly byte[] Data = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>
        /// The folder name holds a new GUID, and xUnit creates a class instance for each test, so
        /// no two tests share a folder.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "htkk_updater_" + Guid.NewGuid().ToString("N"));
        private Server server;

        public void Dispose()
        {
            // server stays null in the test that never starts one, hence the null-conditional
            // call.
            server?.Stop();
            if (Directory.Exists(work))
                Directory.Delete(work, true);
        }

        [Fact]
        public void NewerVersionIsFoundDownloadedInstalledAndRecorded()
        {
            StartServer(("Project/HTKK.exe", NewExe), ("Project/Data.bin", Data));
            string root = Install(server.Url);
            string cf = Path.Combine(root, "Updater", "AppSchedulerCf.xml");
            // The address in AppSchedulerCf.xml (encrypted) takes precedence over the settings' closed port.
            File.WriteAllText(cf, "<AppSchedule><Task><UrlAutoUpdates>" + Foundation.HTKKSecurity.Encrypt(server.Url) + "</UrlAutoUpdates><AppVersion>1.0.95</AppVersion><TimeExcute /></Task></AppSchedule>");
            // The settings point at a port that was just found free, so nothing listens there, and
            // only the address in AppSchedulerCf.xml can reach the server. This file also carries
            // the server's public key.
            File.WriteAllText(Path.Combine(root, "Updater", "UpdateSettings.config"), Settings("http://127.0.0.1:" + FreePort() + "/ServerBalancer.asmx", server.PublicKey));

            // The run counts as finished once the updater has rewritten AppVersion in
            // AppSchedulerCf.xml to 1.0.96.
            RunUpdater(root, () => File.ReadAllText(cf).Contains("<AppVersion>1.0.96</AppVersion>"));

            Assert.Equal(NewExe, File.ReadAllBytes(Path.Combine(root, "Project", "HTKK.exe")));
            Assert.Equal(Data, File.ReadAllBytes(Path.Combine(root, "Project", "Data.bin")));
            Assert.Equal("1.0.96", new CurrVersionMgt(root, Path.Combine(root, "version")).GetCurrVersion());
            // Before installing, the updater copied the old executable under Rollback/1.0.95.
            Assert.Equal(OldExe, File.ReadAllBytes(Path.Combine(root, "Rollback", "1.0.95", "Project", "HTKK.exe")));
            Assert.Contains("<Status>1</Status>", File.ReadAllText(Path.Combine(root, "Rollback", "Rollback.xml")));
            // The server recorded exactly one reported result, and that result starts with "1"
            // followed by a tab.
            Assert.StartsWith("1\t", Assert.Single(server.Results));
        }

        [Fact]
        public void CorruptedBlockIsRefused()
        {
            StartServer(("Project/HTKK.exe", NewExe), ("Project/Data.bin", Data));
            // This marks block 1 of Data.bin, given as path:index with a backslash path, to be
            // served corrupted.
            server.CorruptBlock = @"Project\Data.bin:1";
            string root = Install(server.Url);
            GetVerFilesClient client = Download(root, out int result, out _, out _, out _);

            Assert.NotEqual(0, result);
            // After the refusal, the old executable is unchanged and Data.bin never reaches
            // Project.
            Assert.Equal(-18, client.GetErrNo());
            Assert.Contains(@"Project\Data.bin", client.GetErrorMsg());
            Assert.Equal(OldExe, File.ReadAllBytes(Path.Combine(root, "Project", "HTKK.exe")));
            Assert.False(File.Exists(Path.Combine(root, "Project", "Data.bin")));
        }

        [Fact]
        public void FailedInstallIsRolledBack()
        {
            StartServer(("Project/HTKK.exe", NewExe), ("Project/Lib/a.dll", Data));
            string root = Install(server.Url);
            // A file named Lib sits where a.dll needs a folder. The download into Buffer still
            // succeeds, but installing into Project fails.
            File.WriteAllText(Path.Combine(root, "Project", "Lib"), "a file where the update needs a folder");
            Download(root, out int result, out string[] tempFiles, out DownloadFileInfo[] files, out CurrVersionMgt mgt);
            Assert.Equal(0, result);

            // The steps follow a fixed order: back up the current files, fail the update with
            // error -6, then restore from the backup; failed collects any files that could not be
            // restored.
            Assert.True(Rollback.BackupFile(files, "1.0.95", root));
            Assert.NotEqual(0, mgt.UpdateVersion(tempFiles, "1.0.96", files));
            Assert.Equal(-6, mgt.GetErrNo());
            List<FileInfo> failed = new List<FileInfo>();
            Rollback.RollbackFile("1.0.95", root, ref failed);

            Assert.Empty(failed);
            Assert.Equal(OldExe, File.ReadAllBytes(Path.Combine(root, "Project", "HTKK.exe")));
            Assert.Equal("1.0.95", mgt.GetCurrVersion());
            Assert.Contains("<Status>1</Status>", File.ReadAllText(Path.Combine(root, "Rollback", "Rollback.xml")));
        }

        [Fact]
        public void ServerThatDoesNotAnswerInstallsNothing()
        {
            // No server is started; the URL uses a free port with nothing listening on it.
            string root = Install("http://127.0.0.1:" + FreePort() + "/ServerBalancer.asmx");
            string log = Path.Combine(root, "Updater", "log");

            // The run counts as finished once some log file mentions IsConnectServer.
            RunUpdater(root, () => Directory.Exists(log) && Directory.GetFiles(log).Any(f => File.ReadAllText(f).Contains("IsConnectServer")));

            Assert.Equal(OldExe, File.ReadAllBytes(Path.Combine(root, "Project", "HTKK.exe")));
            Assert.Equal("1.0.95", File.ReadAllText(Path.Combine(root, "version", "CurrVersion.txt")));
            // No Buffer folder exists, so no download was started.
            Assert.False(Directory.Exists(Path.Combine(root, "Buffer")));
            Assert.Contains("<AppVersion>1.0.95</AppVersion>", File.ReadAllText(Path.Combine(root, "Updater", "AppSchedulerCf.xml")));
        }

        /// <summary>Checks, compares and downloads as bw_DoWork does.</summary>
        private GetVerFilesClient Download(string root, out int result, out string[] tempFiles, out DownloadFileInfo[] files, out CurrVersionMgt mgt)
        {
            mgt = new CurrVersionMgt(root, Path.Combine(root, "version"));
            // A return of 0 means the check succeeded; it outputs the latest version and the files
            // listed for it.
            Assert.Equal(0, mgt.CheckLastestVersion("client", "0100000000", server.Url, out string latest, out DownloadFileInfo[] listed));
            files = mgt.CompareCurrWithLastest(listed, server.PublicKey);
            // The worker is never run; the client only takes it in, together with an empty
            // DoWorkEventArgs.
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            GetVerFilesClient client = new GetVerFilesClient(server.Url, 3, Path.Combine(root, "Buffer"), worker, new DoWorkEventArgs(null));
            client.SetPublicKey(server.PublicKey);
            // The files are downloaded into Buffer, and tempFiles returns where they landed for
            // UpdateVersion.
            result = client.DownloadNewVersion(latest, "1.0.95", "client", "0100000000", files, out tempFiles, out _, out _);
            return client;
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the OS pick a free port; the listener is stopped again so
            // the caller can use that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The stand-in serving version 1.0.96 made of the given files.</summary>
        private void StartServer(params (string path, byte[] content)[] files)
        {
            foreach (var f in files)
            {
                // Each file is placed under releases/1.0.96; the forward-slash paths are accepted
                // by Path.Combine.
                string path = Path.Combine(work, "server", "releases", "1.0.96", f.path);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, f.content);
            }
            server = new Server(Path.Combine(work, "server"), FreePort());
            server.Start();
        }

        /// <summary>
        /// Builds an appSettings element with the UpdateServerUrl and UpdatePublicKey keys.
        /// </summary>
        private static string Settings(string url, string publicKey)
        {
            return new System.Xml.Linq.XElement("appSettings",
                new System.Xml.Linq.XElement("add", new System.Xml.Linq.XAttribute("key", "UpdateServerUrl"), new System.Xml.Linq.XAttribute("value", url)),
                new System.Xml.Linq.XElement("add", new System.Xml.Linq.XAttribute("key", "UpdatePublicKey"), new System.Xml.Linq.XAttribute("value", publicKey))).ToString();
        }

        /// <summary>An install of version 1.0.95 as the updater expects it, pointed at url.</summary>
        private string Install(string url)
        {
            string root = Path.Combine(work, "install");
            string updater = Path.Combine(root, "Updater");
            Directory.CreateDirectory(Path.Combine(root, "Project"));
            Directory.CreateDirectory(Path.Combine(root, "DataFiles", "0100000000"));
            Directory.CreateDirectory(Path.Combine(root, "version"));
            Directory.CreateDirectory(updater);
            File.WriteAllBytes(Path.Combine(root, "Project", "HTKK.exe"), OldExe);
            File.WriteAllText(Path.Combine(root, "version", "CurrVersion.txt"), "1.0.95");
            // Copies the assembly that holds CurrVersionMgt, and the Ionic.Zip assembly, into
            // Updater, so the program started by RunUpdater finds them beside it.
            foreach (string assembly in new[] { typeof(CurrVersionMgt).Assembly.Location, typeof(Ionic.Zip.ZipFile).Assembly.Location })
                File.Copy(assembly, Path.Combine(updater, Path.GetFileName(assembly)));
            // The program's config takes its appSettings from UpdateSettings.config, so tests
            // change the URL and key by rewriting that file alone.
            File.WriteAllText(Path.Combine(updater, "Client_VersionUpdate.exe.config"), "<configuration><appSettings file=\"UpdateSettings.config\" /></configuration>");
            // The public key is left empty here; a test that needs it rewrites this file.
            File.WriteAllText(Path.Combine(updater, "UpdateSettings.config"), Settings(url, ""));
            // This schedule has no UrlAutoUpdates, so the URL in the settings is used.
            File.WriteAllText(Path.Combine(updater, "AppSchedulerCf.xml"), "<AppSchedule><Task><AppVersion>1.0.95</AppVersion><TimeExcute /></Task></AppSchedule>");
            return root;
        }

        /// <summary>
        /// Runs the updater under Mono until done holds (at most a minute), then ends it: every run
        /// ends in a message box that would wait for a user.
        /// </summary>
        private static void RunUpdater(string root, Func<bool> done)
        {
            // The path is quoted because the temporary folder may contain spaces.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "Updater", "Client_VersionUpdate.exe") + "\"") { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve backslash paths and paths that differ in letter
            // case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process updater = Process.Start(start))
            {
                try
                {
                    // This waits at most 300 × 200 ms, which is 60 s, and stops early if the
                    // process exits.
                    for (int i = 0; i < 300 && !done() && !updater.HasExited; i++)
                        Thread.Sleep(200);
                    // done is checked again, so a timeout or an early exit fails the test with
                    // this message.
                    Assert.True(done(), "the updater did not get there");
                }
                finally
                {
                    if (!updater.HasExited)
                        updater.Kill();
                    // Waiting for the exit ensures the process has ended before Dispose deletes
                    // the install folder.
                    updater.WaitForExit();
                }
            }
        }
    }
}
