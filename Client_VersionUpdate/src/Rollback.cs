using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using FileTransfer;

namespace Client_VersionUpdate
{
    /// <summary>
    /// Backups of the files an update replaces, under root\Rollback\&lt;version&gt;\ (the tree mirrors
    /// root), and root\Rollback\Rollback.xml: Status 0 while an update made from the backup of
    /// Version is being installed, 1 when no rollback is pending.
    /// </summary>
    public static class Rollback
    {
        /// <summary>Copies the install's current copies of files into the backup of version.</summary>
        public static bool BackupFile(DownloadFileInfo[] files, string version, string root)
        {
            try
            {
                string backup_dir = Path.Combine(root, "Rollback", version);
                foreach (DownloadFileInfo f in files)
                {
                    string source = DownloadFileInfo.LocalPath(root, f.FileName);
                    if (!File.Exists(source))
                        continue;
                    string target = DownloadFileInfo.LocalPath(backup_dir, f.FileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(source, target, true);
                }
                SetStatus(root, "0", version);
                return true;
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("BackupFile", ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the backup of version back into the install. Files that cannot be written are added
        /// to failed; when none failed, Status becomes 1.
        /// </summary>
        public static bool RollbackFile(string version, string root, ref List<FileInfo> failed)
        {
            string backup_dir = Path.Combine(root, "Rollback", version);
            if (Directory.Exists(backup_dir))
            {
                foreach (string backup in Directory.GetFiles(backup_dir, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(root, backup.Substring(backup_dir.Length + 1));
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(backup, target, true);
                    }
                    catch (Exception ex)
                    {
                        Foundation.Log.LogEvent("RollbackFile", ex);
                        failed.Add(new FileInfo(target));
                    }
                }
            }
            if (failed.Count == 0)
                SetStatus(root, "1", version);
            return failed.Count == 0;
        }

        /// <summary>Deletes everything inside dir (the backup of a version other than version), leaving dir empty.</summary>
        public static bool DeleteAllDirectory(string version, string dir)
        {
            try
            {
                foreach (string file in Directory.GetFiles(dir))
                    File.Delete(file);
                foreach (string sub in Directory.GetDirectories(dir))
                    Directory.Delete(sub, true);
                return true;
            }
            catch (Exception ex)
            {
                Foundation.Log.LogEvent("DeleteAllDirectory", ex);
                return false;
            }
        }

        /// <summary>Writes Status (and Version, unless null) into Rollback.xml.</summary>
        internal static void SetStatus(string root, string status, string version)
        {
            string path = Path.Combine(root, "Rollback", "Rollback.xml");
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
                doc.Load(path);
            else
                doc.LoadXml("<Data><Rollback><Status /><Version /></Rollback></Data>");
            doc.SelectSingleNode("/Data/Rollback/Status").InnerText = status;
            if (version != null)
                doc.SelectSingleNode("/Data/Rollback/Version").InnerText = version;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            doc.Save(path);
        }
    }
}
