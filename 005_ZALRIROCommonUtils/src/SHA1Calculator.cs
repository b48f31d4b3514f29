/*
 * Computes the SHA-1 of a string's encoded bytes and returns it as 40 uppercase hex characters
 * without dashes; the one-argument overload uses UTF-8.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace ZALRIRO.Common.Utils
{
    public static class SHA1Calculator
    {
        public static string CalculateHash(string input)
        {
            return CalculateHash(input, Encoding.UTF8);
        }

        // see https://stackoverflow.com/a/11456997
        public static string CalculateHash(string input, Encoding encoding)
        {
            byte[] inputBytes = encoding.GetBytes(input);
            var hash = new SHA1CryptoServiceProvider();
            return BitConverter.ToString(hash.ComputeHash(inputBytes)).Replace("-", string.Empty);
        }
    }
}
