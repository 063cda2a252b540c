using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FileTransfer
{
    /// <summary>
    /// One file of a version as the update server lists it: its path under the install root
    /// (e.g. Project\HTKK.exe), its size in bytes, its SHA-256 hash (base64), the server's RSA
    /// signature over "path|size|hash" (base64) and the size of the blocks it is downloaded in.
    /// </summary>
    [Serializable]
    public class DownloadFileInfo
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string FileHash { get; set; }
        public string FileSignature { get; set; }
        public int BlockSize { get; set; }

        /// <summary>True when the server's signature holds for this path with the given size and hash.</summary>
        internal bool IsSignedFor(string rsaPublicKey, long size, string hash)
        {
            return Verify(rsaPublicKey, Encoding.UTF8.GetBytes(FileName + "|" + size + "|" + hash), FileSignature);
        }

        internal static bool Verify(string rsaPublicKey, byte[] data, string signature)
        {
            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(rsaPublicKey);
                    return rsa.VerifyData(data, "SHA256", Convert.FromBase64String(signature));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        internal static string HashFile(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(path))
                return Convert.ToBase64String(sha.ComputeHash(fs));
        }

        /// <summary>The local path of a listed file under dir (the list separates folders with \).</summary>
        internal static string LocalPath(string dir, string fileName)
        {
            return Path.Combine(dir, fileName.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    /// <summary>
    /// What GetVerFilesClient reports with each progress step: sizes in KB, file counts and the
    /// file being downloaded.
    /// </summary>
    public class DownloadProgress
    {
        private int total_size;
        private int total_num_files;
        private int downloaded_size;
        private int downloaded_num_files;
        private string down_fname;

        public DownloadProgress(int totalSize, int totalNumFiles, int downloadedSize, int downloadedNumFiles, string downFname)
        {
            total_size = totalSize;
            total_num_files = totalNumFiles;
            downloaded_size = downloadedSize;
            downloaded_num_files = downloadedNumFiles;
            down_fname = downFname;
        }

        public int GetTotalSize() { return total_size; }
        public int GetTotalNumFiles() { return total_num_files; }
        public int GetDownloadedSize() { return downloaded_size; }
        public int GetDownloadedNumFiles() { return downloaded_num_files; }
        public string GetDownFname() { return down_fname; }
    }
}
