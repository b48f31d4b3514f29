/*
 * Offers two separate ways to turn a string into Base64 text and back. Encrypt and Decrypt pass a
 * constant password to the nested Crypt class, which derives a Rijndael key and IV with
 * Rfc2898DeriveBytes from that password and fixed salt bytes and works on the text's UTF-16 bytes.
 * EncryptLocal and DecryptLocal use Windows DPAPI in current-user scope with fixed entropy over
 * UTF-8 bytes, so their output decrypts only for the same Windows user. Output from one pair
 * cannot be read by the other pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utils
{
    /// <summary>
    /// Provides methods to encrypt and to decrypt a value.
    /// </summary>
    public static class StringProtector
    {
        /// <summary>
        /// Password for key derivation in Crypt; changing it makes all earlier Encrypt output
        /// undecryptable.
        /// </summary>
        private const string SaltText = "SALT_TEXT_PLACEHOLDER";
        /// <summary>
        /// The same entropy must be passed to Protect and Unprotect, so changing it breaks
        /// DecryptLocal for stored values.
        /// </summary>
        static readonly byte[] Entropy = {1, 2, 3, 4, 5};
        static readonly Crypt Crypter = new Crypt();

        /// <summary>
        /// Encrypt a text.
        /// </summary>
        /// <param name="plainText">The text that will be encrypted.</param>
        /// <returns>Returns encrypted text.</returns>
        public static string Encrypt(string plainText)
        {
            if (plainText == null)
                throw new ArgumentNullException("plainText");

            // The empty string is not special-cased here: padding still yields one 16-byte block,
            // which is 24 Base64 characters.
            return Crypter.Encrypt(plainText, SaltText);
        }

        /// <summary>
        /// Decrypt an encrypted text.
        /// </summary>
        /// <param name="encryptedText">The encrypted text that will be decrypted.</param>
        /// <returns>Returns a decrypted text.</returns>
        public static string Decrypt(string encryptedText)
        {
            if (encryptedText == null)
                throw new ArgumentNullException("encryptedText");

            return Crypter.Decrypt(encryptedText, SaltText);
        }

        /// <summary>
        /// Encrypt a text using local key.
        /// </summary>
        public static string EncryptLocal(string plainText)
        {
            if (plainText == null)
                throw new ArgumentNullException("plainText");
            // Empty input short-circuits, so "" round-trips as "" without calling DPAPI.
            if (plainText == string.Empty)
                return string.Empty;

            var byteArray = Encoding.UTF8.GetBytes(plainText);
            var encryptedData = ProtectedData.Protect(byteArray, Entropy, DataProtectionScope.CurrentUser);

            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Decrypt an encrypted text that encrypted using EncryptLocal.
        /// </summary>
        public static string DecryptLocal(string encryptedText)
        {
            if (encryptedText == null)
                throw new ArgumentNullException("encryptedText");
            if (encryptedText == string.Empty)
                return string.Empty;

            // Non-Base64 input throws FormatException; data protected under another user or other
            // entropy makes Unprotect throw.
            var byteArray = Convert.FromBase64String(encryptedText);
            var decryptedData = ProtectedData.Unprotect(byteArray, Entropy, DataProtectionScope.CurrentUser);

            return Encoding.UTF8.GetString(decryptedData);
        }

        #region Nested type: Crypt

        class Crypt
        {
            #region Methods

            public string Encrypt(string clearText, string password)
            {
                // Unicode is UTF-16, so "ab" gives 4 bytes, unlike the UTF-8 used by the local
                // methods.
                var bytesClearText = Encoding.Unicode.GetBytes(clearText);

                // The two GetBytes calls run left to right on one derivation stream: the first 32
                // bytes become the key and the next 16 the IV. Decrypt must request the same sizes
                // in the same order to get a matching pair.
                using (var rgbKey = new Rfc2898DeriveBytes(password, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 }))
                {
                    var bytesEncrypted = Encrypt(bytesClearText, rgbKey.GetBytes(32), rgbKey.GetBytes(16));
                    return Convert.ToBase64String(bytesEncrypted);
                }
            }

            public byte[] Encrypt(byte[] clearData, byte[] key, byte[] iv)
            {
                using (var ms = new MemoryStream())
                {
                    using (var alg = Rijndael.Create())
                    {
                        alg.Key = key;
                        alg.IV = iv;
                        // Disposing the CryptoStream before ToArray writes the final padded block;
                        // 4 clear bytes become 16 cipher bytes.
                        using (var cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                            cs.Write(clearData, 0, clearData.Length);
                        return ms.ToArray();
                    }
                }
            }

            public string Decrypt(string cipherText, string password)
            {
                var bytesCipherText = Convert.FromBase64String(cipherText);

                // The salt, sizes and order match Encrypt, so the same key and IV are derived.
                using (var rgbKey = new Rfc2898DeriveBytes(password, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 }))
                {
                    var bytesPlainText = Decrypt(bytesCipherText, rgbKey.GetBytes(32), rgbKey.GetBytes(16));
                    return Encoding.Unicode.GetString(bytesPlainText);
                }
            }

            public byte[] Decrypt(byte[] cipherData, byte[] key, byte[] iv)
            {
                using (var ms = new MemoryStream())
                {
                    using (var alg = Rijndael.Create())
                    {
                        alg.Key = key;
                        alg.IV = iv;
                        // Disposing the stream here checks and removes the padding, so a wrong key
                        // or corrupted data can throw at this point.
                        using (var cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write))
                            cs.Write(cipherData, 0, cipherData.Length);
                        return ms.ToArray();
                    }
                }
            }

            #endregion
        }

        #endregion
    }
}
