using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace FileTransfer
{
    /// <summary>
    /// The install's version: the current version code is kept in versionDir\CurrVersion.txt and
    /// download results in versionDir\DownloadResult.txt. Asks the update server for the latest
    /// version, picks the files that differ from the install and installs the downloaded ones.
    /// Error numbers: -1 access denied, -4 directory not found, -6 could not make a directory,
    /// -20 the server could not be asked.
    /// </summary>
    public class CurrVersionMgt
    {
        private string root_dir;
        private string version_dir;
        private int err_no;

        public CurrVersionMgt(string rootPath, string versionDir)
        {
            root_dir = rootPath;
            version_dir = versionDir;
        }

        /// <summary>The current version code, or null when the install has none recorded.</summary>
        public string GetCurrVersion()
        {
            string path = Path.Combine(version_dir, "CurrVersion.txt");
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        /// <summary>
        /// Asks the server for the latest version and its files. Returns 0 on success, else the
        /// server's error code or -20.
        /// </summary>
        public int CheckLastestVersion(string clientGuiID, string taxCodes, string serverUri, out string latestVersion, out DownloadFileInfo[] files)
        {
            latestVersion = null;
            files = null;
            try
            {
                XmlDocument reply = GetVerFilesClient.Call(serverUri, "CheckVersion", "clientGuiID", clientGuiID, "taxCodes", taxCodes);
                err_no = int.Parse(reply.SelectSingleNode("/CheckVersionResult/ErrCode").InnerText);
                if (err_no != 0)
                    return err_no;
                latestVersion = reply.SelectSingleNode("/CheckVersionResult/LatestVersion").InnerText;
                files = reply.SelectNodes("/CheckVersionResult/Files/File").Cast<XmlElement>().Select(n => new DownloadFileInfo
                {
                    FileName = n.GetAttribute("Name"),
                    FileSize = long.Parse(n.GetAttribute("Size")),
                    FileHash = n.GetAttribute("Hash"),
                    FileSignature = n.GetAttribute("Signature"),
                    BlockSize = int.Parse(n.GetAttribute("BlockSize"))
                }).ToArray();
                return 0;
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("CheckLastestVersion", ex);
                err_no = -20;
                return err_no;
            }
        }

        /// <summary>
        /// The files to download: those missing from the install, and those for which the server's
        /// signature does not hold with the local file's size and hash.
        /// </summary>
        public DownloadFileInfo[] CompareCurrWithLastest(DownloadFileInfo[] serverFiles, string rsaPublicKey)
        {
            if (serverFiles == null)
                return null;
            List<DownloadFileInfo> act_down_files = new List<DownloadFileInfo>();
            foreach (DownloadFileInfo f in serverFiles)
            {
                string local = DownloadFileInfo.LocalPath(root_dir, f.FileName);
                if (!File.Exists(local) || !f.IsSignedFor(rsaPublicKey, new FileInfo(local).Length, DownloadFileInfo.HashFile(local)))
                    act_down_files.Add(f);
            }
            return act_down_files.ToArray();
        }

        /// <summary>Records the result of downloading a version.</summary>
        public void SetDownloadResult(string version, bool isError)
        {
            try
            {
                Directory.CreateDirectory(version_dir);
                File.AppendAllText(Path.Combine(version_dir, "DownloadResult.txt"), DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\t" + version + "\t" + (isError ? "failed" : "ok") + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("SetDownloadResult", ex);
            }
        }

        /// <summary>
        /// Copies the downloaded files (tempFiles, in the order of files) to their places under the
        /// install root, then records latestVersion as the current version and marks the backup as
        /// no longer pending (Rollback.xml Status 1). Returns 0, or the error number.
        /// </summary>
        public int UpdateVersion(string[] tempFiles, string latestVersion, DownloadFileInfo[] files)
        {
            err_no = 0;
            for (int i = 0; i < files.Length; i++)
            {
                string target = DownloadFileInfo.LocalPath(root_dir, files[i].FileName);
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                }
                catch (Exception ex)
                {
                    Foundation.Log.LogEvent("UpdateVersion", ex);
                    err_no = -6;
                    return err_no;
                }
                try
                {
                    File.Copy(tempFiles[i], target, true);
                }
                catch (DirectoryNotFoundException ex)
                {
                    Foundation.Log.LogEvent("UpdateVersion", ex);
                    err_no = -4;
                    return err_no;
                }
                catch (Exception ex)
                {
                    Foundation.Log.LogEvent("UpdateVersion", ex);
                    err_no = -1;
                    return err_no;
                }
            }
            try
            {
                Directory.CreateDirectory(version_dir);
                File.WriteAllText(Path.Combine(version_dir, "CurrVersion.txt"), latestVersion);
                Client_VersionUpdate.Rollback.SetStatus(root_dir, "1", null);
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("UpdateVersion", ex);
                err_no = -1;
            }
            return err_no;
        }

        public int GetErrNo()
        {
            return err_no;
        }
    }
}
