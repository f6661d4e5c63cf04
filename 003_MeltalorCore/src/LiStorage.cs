/*
 * Wraps an ILiStorage with the calls the rest of the program uses. Reading and writing go through
 * fixed mode, access and share values, and stream names can be filtered by wildcard. LiStorageItem
 * pairs such a wrapper with one item name and asks the wrapped storage for that item's URI.
 */
using System;
using System.IO;
using System.Linq;

namespace Meltalor.Core
{
    /// <summary>
    /// Platform-neutral access to a storage folder.
    /// </summary>
    public class LiStorage
    {
        public ILiStorage storage { get; private set; }

        public LiStorage(ILiStorage storage)
        {
            this.storage = storage;
        }

        public string name { get { return storage.name; } }
        public Uri uri { get { return storage.uri; } }
        public long freeSpace { get { return storage.freeSpace; } }

        public LiStorage openStorage(string name, bool createIfNotExists = false)
        {
            // With createIfNotExists the call goes to createStorage, so the result for a folder
            // that already exists depends on that implementation.
            return new LiStorage(createIfNotExists ? storage.createStorage(name) : storage.openStorage(name));
        }

        /// <summary>
        /// Opens a sub-storage by a '/'-separated path, e.g. "Updates/viewer".
        /// </summary>
        public LiStorage openStorageByPath(string path, bool createIfNotExists)
        {
            var result = this;
            // RemoveEmptyEntries skips doubled and trailing slashes, so "a//b/" opens a and then
            // b. An empty path returns this same object.
            foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                result = result.openStorage(part, createIfNotExists);
            return result;
        }

        public bool streamExists(string name) { return storage.streamExists(name); }
        public long getStreamSize(string name) { return storage.getStreamSize(name); }
        public void removeStream(string name) { storage.removeStream(name); }
        public string[] getAllStorageNames() { return storage.getAllStorageNames(); }

        public string[] getAllStreamNames(string pattern)
        {
            return storage.getAllStreamNames().Where(x => LiPath.isMatch(x, pattern)).ToArray();
        }

        public Stream openStreamRead(string name, int bufferSize)
        {
            // Read sharing lets other readers open the stream at the same time but not writers.
            return storage.openStream(name, LiStreamMode.Open, LiStreamAccess.Read, LiStreamShare.Read, bufferSize);
        }

        public Stream createStream(string name, int bufferSize)
        {
            // Create mode makes a new stream, or empties an existing one, before writing.
            return storage.openStream(name, LiStreamMode.Create, LiStreamAccess.Write, LiStreamShare.Read, bufferSize);
        }
    }

    public class LiStorageItem
    {
        public LiStorage storage { get; private set; }
        public string name { get; private set; }

        public LiStorageItem(LiStorage storage, string name)
        {
            this.storage = storage;
            this.name = name;
        }

        public Uri uri { get { return storage.storage.getItemUri(name); } }
    }
}
