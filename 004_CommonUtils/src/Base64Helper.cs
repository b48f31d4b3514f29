/*
 * Converts strings to and from Base64 through their UTF-8 bytes, so FromBase64 reverses ToBase64
 * exactly; malformed Base64 input makes Convert throw a FormatException.
 */
using System;
using System.Text;

namespace Common.Utils
{
    public static class Base64Helper
    {
        public static string ToBase64(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return (Convert.ToBase64String(bytes));
        }

        public static string FromBase64(string text)
        {
            var bytes = Convert.FromBase64String(text);
            return (Encoding.UTF8.GetString(bytes));
        }
    }
}
