/*
 * Supplies AES-wrapping streams and MD5 or SHA-1 digests through the ILiCoreProvider interface,
 * using System.Security.Cryptography for the hashing.
 */
using Meltalor.Core;
using System.IO;


namespace Meltalor.Core
{
    public class LiWinCoreProvider : ILiCoreProvider
    {
        //----------------------AES-------------------------

        public Stream createAesStream(Stream baseStream, string key, byte[] salt)
        {
            return new LiWinAesCryptor(baseStream, key, salt);
        }

        //----------------------Hash-------------------------

        public byte[] getMD5(Stream stream)
        {
            // ComputeHash reads from the stream's current position to its end, and each call
            // creates and disposes its own hash object.
            using (var md5 = System.Security.Cryptography.MD5.Create())
               return md5.ComputeHash(stream);
        }

        public byte[] getSHA1(Stream stream)
        {
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                return sha1.ComputeHash(stream);
        }

    }
}
