/*
 * Stand-in for the maker's firmware encryption library, which is not to be had. It decrypts a
 * .tdf file with AES-256-CBC (PKCS7 padding); the AES key is the SHA-256 of the key string
 * (UTF-8) and the IV is the first 16 bytes of that hash.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FirmwareEncryption
{
    public static class DecryptionDecryption
    {
        /// <summary>
        /// Decrypts the file src into the file dst; a wrong key or a damaged file throws.
        /// </summary>
        public static void Decrypt(string src, string dst, string key)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            using (var aes = Aes.Create())
            {
                aes.Key = hash;
                File.WriteAllBytes(dst, aes.DecryptCbc(File.ReadAllBytes(src), hash.AsSpan(0, 16)));
            }
        }
    }
}
