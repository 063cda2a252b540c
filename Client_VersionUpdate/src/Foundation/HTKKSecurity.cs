using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Foundation
{
    /// <summary>
    /// The machine's id sent to the update server, and the cipher of the values kept in
    /// AppSchedulerCf.xml (server address, proxy, port, user name, password): AES with the
    /// updater's own key, the IV first, in base64.
    /// </summary>
    public static class HTKKSecurity
    {
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Client_VersionUpdate.AppSchedulerCf"));

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    return Convert.ToBase64String(aes.IV.Concat(encryptor.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
            }
        }

        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        /// <summary>
        /// The serial number of the first hard disk (WMI); on Linux the machine id.
        /// </summary>
        public static string GetHDDSerialNo()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_PhysicalMedia"))
            {
                foreach (ManagementObject disk in searcher.Get())
                {
                    if (disk["SerialNumber"] != null)
                        return disk["SerialNumber"].ToString().Trim();
                }
            }
            return Environment.MachineName;
        }
    }

    public static class Log
    {
        /// <summary>Appends the error to the day's log, log\ddMMyyyy.log beside the updater.</summary>
        public static void LogEvent(string method, Exception ex)
        {
            HTKK.Forms.frmFormStart.WriteLog(DateTime.Now.ToString("ddMMyyyy"), method, ex.ToString());
        }
    }
}
