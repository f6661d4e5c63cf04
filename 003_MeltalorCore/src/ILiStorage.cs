/*
 * Describes one folder of a platform's storage through the interface that LiStorage wraps. The
 * enums mirror the .NET file mode, access and share options, so openStream needs no platform
 * types. Both exceptions extend FileNotFoundException, so a catch for that type also catches a
 * missing storage or stream.
 */
using System;
using System.IO;

namespace Meltalor.Core
{
    public enum LiStreamMode { Append, Create, CreateNew, Open, OpenOrCreate, Truncate }
    public enum LiStreamAccess { Read, ReadWrite, Write }
    public enum LiStreamShare { None, Read, ReadWrite, Write }

    [Flags]
    public enum LiStreamAttribute { Normal = 0, Hidden = 1, System = 2 }

    /// <summary>
    /// One folder of a platform's storage; names are relative to it.
    /// </summary>
    public interface ILiStorage
    {
        string name { get; }
        Uri uri { get; }
        long freeSpace { get; }
        Uri getItemUri(string item);
        ILiStorage createStorage(string name);
        ILiStorage openStorage(string name);
        DateTime getStreamLastWriteTime(string name);
        long getStreamSize(string name);
        void rename(string name, string desName);
        Stream openStream(string name, LiStreamMode mode, LiStreamAccess access, LiStreamShare share, int bufferSize);
        void removeStream(string name);
        void removeStorage(string name);
        bool storageExists(string name);
        bool streamExists(string name);
        void setAttributes(string name, LiStreamAttribute attributes);
        LiStreamAttribute getAttributes(string name);
        string[] getAllStorageNames();
        string[] getAllStreamNames();
    }

    public class LiStorageNotFoundException : FileNotFoundException
    {
        public LiStorageNotFoundException(string path)
            : base("Could not find the storage: " + path, path)
        {
        }
    }

    public class LiStreamNotFoundException : FileNotFoundException
    {
        public LiStreamNotFoundException(Uri uri, string name)
            : base("Could not find the stream: " + name, new Uri(uri, name).LocalPath)
        {
        }
    }
}
