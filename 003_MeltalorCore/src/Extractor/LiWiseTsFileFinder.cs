using System.Collections.Generic;
using System.IO;
using Meltalor.Core;

namespace Meltalor.Extractor
{
    /// <summary>
    /// Finds TS files by content, not by name: 0x47 at offsets 0, 188 and 376.
    /// </summary>
    public class LiWiseTsFileFinder
    {
        public const int packetSize = 188;
        private readonly string pattern;

        public List<LiStorageItem> tsStorageItems { get; private set; }

        public LiWiseTsFileFinder(string pattern)
        {
            this.pattern = pattern;
            tsStorageItems = new List<LiStorageItem>();
        }

        /// <summary>
        /// Searches the storage and its sub-storages down to level levels (0: the storage alone).
        /// </summary>
        public void start(LiStorage storage, int level)
        {
            foreach (var name in storage.getAllStreamNames(pattern))
                using (var stream = storage.openStreamRead(name, 0))
                    if (isTs(stream))
                        tsStorageItems.Add(new LiStorageItem(storage, name));

            if (level > 0)
                foreach (var name in storage.getAllStorageNames())
                    start(storage.openStorage(name), level - 1);
        }

        public static bool isTs(Stream stream)
        {
            var buffer = new byte[packetSize * 2 + 1];
            return read(stream, buffer) == buffer.Length && buffer[0] == 0x47 && buffer[packetSize] == 0x47 && buffer[packetSize * 2] == 0x47;
        }

        /// <summary>
        /// Fills the buffer unless the stream ends first; returns the count read.
        /// </summary>
        internal static int read(Stream stream, byte[] buffer)
        {
            int count = 0, n;
            while (count < buffer.Length && (n = stream.Read(buffer, count, buffer.Length - count)) > 0)
                count += n;
            return count;
        }
    }
}
