/*
 * Converts a string to Base64 AES ciphertext and back, using a key and IV built into the code.
 * Both methods use the same key, IV and the Aes.Create defaults (CBC, PKCS7 padding), so
 * DecryptString reverses EncryptString. The validator uses this pair for the evaluation expiry
 * file.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Evmeto.Management.Common.DotNet.Licensing
{
    public static class Encryption
    {
        public static string EncryptString(string plainText)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = "PLACEHOLDER_KEY!"u8.ToArray();
                aesAlg.IV = new byte[16];

                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // ToArray must run after the writer and crypto stream are disposed at the end of
                // the inner using. Disposing flushes the final padded block, and reading earlier
                // would drop it.
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    var encryptedText = msEncrypt.ToArray();
                    return Convert.ToBase64String(encryptedText);
                }
            }
        }

        /// <summary>
        /// Text is decoded as UTF-8, which matches the StreamWriter default used when encrypting.
        /// Invalid Base64 throws FormatException, and a wrong key or damaged data usually throws
        /// CryptographicException.
        /// </summary>
        public static string DecryptString(string encryptedText)
        {
            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = "PLACEHOLDER_KEY!"u8.ToArray();
                aesAlg.IV = new byte[16];

                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                var decryptedBytes = Convert.FromBase64String(encryptedText);
                var resultBytes = decryptor.TransformFinalBlock(decryptedBytes, 0, decryptedBytes.Length);
                return System.Text.Encoding.UTF8.GetString(resultBytes);
            }
        }
    }
}
