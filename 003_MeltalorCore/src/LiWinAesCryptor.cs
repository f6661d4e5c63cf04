using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace Meltalor.Core
{
    /// <summary>
    /// Reads the AES-256-CBC (PKCS7) plain text of baseStream; key and IV are the first 48 bytes of
    /// PBKDF2-HMAC-SHA1 of the password and salt, 1000 iterations.
    /// </summary>
    public class LiWinAesCryptor : CryptoStream
    {
        public LiWinAesCryptor(Stream baseStream, string key, byte[] salt)
            : base(baseStream, createDecryptor(key, salt), CryptoStreamMode.Read)
        {
        }

        private static ICryptoTransform createDecryptor(string key, byte[] salt)
        {
            byte[] bytes;
            using (var derive = new Rfc2898DeriveBytes(key, salt, 1000))
                bytes = derive.GetBytes(48);
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                return aes.CreateDecryptor(bytes.Take(32).ToArray(), bytes.Skip(32).ToArray());
            }
        }
    }
}
