/*
 * Derives and checks Argon2id password hashes. CreateSalt makes a random 16-byte salt,
 * HashPassword turns the UTF-8 bytes of a password plus that salt into a 16-byte hash, and
 * VerifyHash recomputes the hash with the given salt and compares the bytes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Konscious.Security.Cryptography;

namespace ZALRIRO.Common.Utils
{
    // see https://github.com/kmaragon/Konscious.Security.Cryptography/
    public static class Argon2Helper
    {
        public static byte[] CreateSalt()
        {
            byte[] salt = new byte[16]; // 128 bit
            new RNGCryptoServiceProvider().GetBytes(salt);
            return salt;
        }

        public static byte[] HashPassword(string password, byte[] salt)
        {
            var pwbytes = Encoding.UTF8.GetBytes(password);

            var argon2 = new Argon2id(pwbytes)
            {
                Salt = salt,
                DegreeOfParallelism = 8,   // 8 threads
                Iterations = 4,            // 4 iterations (do not forget to increment this number if you need more security)
                MemorySize = 1024 * 128    // 128 megabytes
            };
            return argon2.GetBytes(16); // 128 bit
        }

        public static bool VerifyHash(string password, byte[] salt, byte[] hash)
        {
            var newHash = HashPassword(password, salt);
            // The salt and cost settings must match the ones used at creation; changing any
            // parameter in HashPassword makes every stored hash fail here.
            return hash.SequenceEqual(newHash);
        } 
    }
}
