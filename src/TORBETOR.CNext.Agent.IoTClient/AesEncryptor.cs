using System;
using System.Security.Cryptography;
using System.Text;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// Decrypts the stored cloud secret (CloudEncryptedSecretKey with CloudEncryptionIv). The
    /// settings keep only the cipher text and its IV, and the encryptor is built with no argument,
    /// so the key is the agent's own: AES-256 in CBC mode with PKCS7 padding, keyed by the SHA-256
    /// hash of the UTF-8 application name "TORBETOR.CNext.Agent".
    /// </summary>
    public class AesEncryptor : IAesEncryptor
    {
        private const string ApplicationName = "TORBETOR.CNext.Agent";

        public string Decrypt(string cipherText, string iv)
        {
            using (var sha256 = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(ApplicationName));
                aes.IV = Convert.FromBase64String(iv);
                var cipherBytes = Convert.FromBase64String(cipherText);
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
                }
            }
        }
    }
}
