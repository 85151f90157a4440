/*
 * Turns a string into Base64 and back with a pass phrase. Encrypt draws a new salt and IV for each
 * call, derives the AES key from the phrase and salt, and writes salt, IV and cipher text in that
 * order. Decrypt reads the first 32 bytes back to rebuild the same key before it decrypts the
 * rest. Both methods must keep the same sizes and iteration count, or earlier texts no longer
 * decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DropPrintCS
{
    /// <summary>
    /// AES encryption with a key derived from a pass phrase (PBKDF2). The random salt and IV are
    /// kept in front of the cipher text, and the whole is returned as Base64.
    /// </summary>
    public static class StringCipher
    {
        /// <summary>
        /// A 32-byte key makes the cipher AES-256.
        /// </summary>
        private const int KeySize = 32;
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int DerivationIterations = 1000;

        public static string Encrypt(string plainText, string passPhrase)
        {
            byte[] salt = RandomBytes(SaltSize);
            byte[] iv = RandomBytes(IvSize);
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(password.GetBytes(KeySize), iv))
            using (var memoryStream = new MemoryStream())
            {
                // The salt and IV are written unencrypted, ahead of the CryptoStream output,
                // giving the layout [16 salt][16 IV][cipher]. Decrypt depends on these offsets.
                memoryStream.Write(salt, 0, salt.Length);
                memoryStream.Write(iv, 0, iv.Length);
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                    // FlushFinalBlock writes the padded last block, which ToArray would miss
                    // without it. For example, 5 plain bytes pad to one 16-byte block, so the
                    // output is 48 bytes in all, or 64 Base64 characters.
                    cryptoStream.FlushFinalBlock();
                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }

        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Input that decodes to fewer than 32 bytes makes Array.Copy throw. A wrong pass
            // phrase gives a wrong key, which typically surfaces as a CryptographicException on
            // the padding during ReadToEnd.
            byte[] all = Convert.FromBase64String(cipherText);
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Array.Copy(all, 0, salt, 0, SaltSize);
            Array.Copy(all, SaltSize, iv, 0, IvSize);
            using (var password = new Rfc2898DeriveBytes(passPhrase, salt, DerivationIterations))
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(password.GetBytes(KeySize), iv))
            using (var memoryStream = new MemoryStream(all, SaltSize + IvSize, all.Length - SaltSize - IvSize))
            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(cryptoStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
