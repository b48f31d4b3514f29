/*
 * Extension that hashes a string's UTF-8 bytes with SHA-512 and returns the 64-byte digest as
 * uppercase hex text.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZALRIRO.Common.Utils.Extensions
{
    public static class CryptographicExtensions
    {
        public static string GetSHA512(this string input)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            using (SHA512 h = SHA512.Create())
            {
                byte[] hash = h.ComputeHash(inputBytes);
                var sb = new StringBuilder(128);
                // Each byte becomes two uppercase hex digits, which fill the 128-character
                // capacity.
                foreach (byte b in hash)
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}
