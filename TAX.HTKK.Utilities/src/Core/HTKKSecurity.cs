using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace TAX.HTKK.Utilities.Core
{
    /// <summary>
    /// Encryption of the values a declaration sends only to the tax office (bank account numbers):
    /// RSA with the public key of the certificate file the form names, in base64.
    /// </summary>
    public static class HTKKSecurity
    {
        /// <summary>
        /// The UTF-8 bytes of the value encrypted with the certificate's RSA public key (PKCS#1
        /// v1.5 padding), in base64. certName is the path of the certificate file (.cer).
        /// </summary>
        public static string MaHoaDuLieu(string data, string certName)
        {
            X509Certificate2 cert = new X509Certificate2(certName);
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(data), false));
        }
    }
}
