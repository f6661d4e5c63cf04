using System.IO;

namespace Meltalor.Core
{
    /// <summary>
    /// Holds the platform provider and the log writer that every message of the core goes through.
    /// </summary>
    public static class LiModule
    {
        public static ILiCoreProvider provider { get; private set; }

        public static LiLogWriter logWriter { get; set; }

        /// <summary>
        /// Starts with a writer that drops everything; callers add theirs with +=.
        /// </summary>
        public static void init(ILiCoreProvider provider)
        {
            LiModule.provider = provider;
            logWriter = new LiLogWriterStream(StreamWriter.Null);
        }
    }

    public interface ILiCoreProvider
    {
        Stream createAesStream(Stream baseStream, string key, byte[] salt);
        byte[] getMD5(Stream stream);
        byte[] getSHA1(Stream stream);
    }
}
