using System.Security.Cryptography;
using System.Text;

namespace TAX.HTKK.ComputeHash
{
    /// <summary>The keyed hash written into an exported declaration.</summary>
    public static class HashGenerator
    {
        /// <summary>HMAC-SHA256 of the UTF-8 text under the UTF-8 key, as upper-case hex.</summary>
        public static string GenerateKey(string text, string key)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) hex.Append(b.ToString("X2"));
                return hex.ToString();
            }
        }
    }
}
