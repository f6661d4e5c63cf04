/*
 * Exposes a local directory as a storage: its subdirectories are child storages and its files are
 * streams, each addressed by a name joined onto the directory path. Callers outside the class get
 * an instance only through createLiStorage, which wraps it in LiStorage, or through createStorage
 * and openStorage on a parent, because the constructor is private. The constructor checks that the
 * directory exists or creates it. The library's mode, access, share and attribute enums are
 * translated one by one into their System.IO counterparts.
 */
using Meltalor.Core;
using System;
using System.IO;


namespace Meltalor.Core
{
    public class LiWinStorge: ILiStorage
    {
        /// <summary>
        /// Stored with a trailing directory separator added by LiPath.addLastSeparator.
        /// </summary>
        public string path { get; private set; }

        public static LiStorage createLiStorage(string path, bool createIfNotExists=false)
        {
            return new LiStorage(new LiWinStorge(path,createIfNotExists));
        }

        private LiWinStorge(string path, bool createIfNotExists = false)
        {
            this.path = LiPath.addLastSeparator(path, Path.DirectorySeparatorChar);
            // The existence check and creation use the argument as given, not the normalized path;
            // a missing directory throws LiStorageNotFoundException unless createIfNotExists is
            // true.
            if (!Directory.Exists(path))
            {
                if (createIfNotExists)
                    Directory.CreateDirectory(path);
                else
                    throw new LiStorageNotFoundException(path);
            }
        }

        public string name
        {
            // The trailing separator is removed first, since Path.GetFileName returns an empty
            // string for a path ending in a separator; for example "C:\data\docs\" becomes "docs".
            get { return Path.GetFileName(LiPath.removeLastSeparator(path)); }
        }

        public Uri uri
        {
            get { return new Uri(LiPath.addLastSeparator(path, Path.DirectorySeparatorChar)); }
        }

        public long freeSpace
        {
            get
            {
                // DriveInfo of the storage path is narrowed to its drive root via Name, and that
                // drive's free space available to the current user is returned.
                var root = new DriveInfo(path);
                var fullRoot = new DriveInfo(root.Name);
                return fullRoot.AvailableFreeSpace;
            }
        }

        public Uri getItemUri(string item)
        {
            // Path.Combine discards the storage path if item is itself a rooted path.
            return new Uri(Path.Combine(path, item));
        }

        public ILiStorage createStorage(string name)
        {
            var p = Path.Combine(path, name);
            // CreateDirectory does nothing if the directory already exists, so this also opens an
            // existing child storage.
            Directory.CreateDirectory(p);
            return new LiWinStorge(p);
        }

        public ILiStorage openStorage(string name)
        {
            var p = Path.Combine(path, name);
            // The check runs here so the missing path is reported before the constructor is
            // reached.
            if (!Directory.Exists(p))
                throw new LiStorageNotFoundException(p);

            return new LiWinStorge(p);
        }

        public DateTime getStreamLastWriteTime(string name)
        {
            return File.GetLastWriteTime(Path.Combine(path, name));
        }

        public long getStreamSize(string name)
        {
            var fileInfo = new FileInfo(Path.Combine(path, name));
            return fileInfo.Length;
        }

        public void rename(string name, string desName)
        {
            var oldPath = Path.Combine(path, name);
            var newPath = Path.Combine(path, desName);
            // File.Move throws if a file named desName already exists.
            File.Move(oldPath, newPath);
        }

        public Stream openStream(string name, LiStreamMode mode, 
            LiStreamAccess access, LiStreamShare share, int bufferSize)
        {
            // These starting values remain if an enum value matches no case: Append mode, Read
            // access and no sharing.
            FileMode fileMode=FileMode.Append;
            switch (mode)
            {
                case LiStreamMode.Append: fileMode = FileMode.Append; break;
                case LiStreamMode.Create: fileMode = FileMode.Create; break;
                case LiStreamMode.CreateNew: fileMode = FileMode.CreateNew; break;
                case LiStreamMode.Open: fileMode = FileMode.Open; break;
                case LiStreamMode.OpenOrCreate: fileMode = FileMode.OpenOrCreate; break;
                case LiStreamMode.Truncate: fileMode = FileMode.Truncate; break;
            }
            FileAccess fileAccess=FileAccess.Read;
            switch (access)
            {
                case LiStreamAccess.Read: fileAccess = FileAccess.Read; break;
                case LiStreamAccess.ReadWrite: fileAccess = FileAccess.ReadWrite; break;
                case LiStreamAccess.Write: fileAccess = FileAccess.Write; break;
            }
            FileShare fileShare = FileShare.None;
            switch (share)
            {
                case LiStreamShare.None: fileShare = FileShare.None; break;
                case LiStreamShare.Read: fileShare = FileShare.Read; break;
                case LiStreamShare.ReadWrite: fileShare = FileShare.ReadWrite; break;
                case LiStreamShare.Write: fileShare = FileShare.Write; break;
            }
            return File.Open(Path.Combine(path, name), fileMode, fileAccess, fileShare);
        }

        public void removeStream(string name)
        {
            File.Delete(Path.Combine(path, name));
        }

        public void removeStorage(string name)
        {
            // The delete is recursive, so all files and subdirectories inside are removed as well.
            Directory.Delete(Path.Combine(path, name),true);
        }

        public bool storageExists(string name)
        {
            return Directory.Exists(Path.Combine(path, name));
        }

        public bool streamExists(string name)
        {
            return File.Exists(Path.Combine(path, name));
        }

        public void setAttributes(string name, LiStreamAttribute attributes)
        {
            // Starting from zero means any attribute other than Hidden and System, such as
            // ReadOnly, is cleared on the file.
            FileAttributes attrs = 0; 
            var p = Path.Combine(path, name);
            if (attributes.HasFlag(LiStreamAttribute.Hidden))
                attrs|=FileAttributes.Hidden;
            if (attributes.HasFlag(LiStreamAttribute.System))
                attrs |= FileAttributes.System;

            File.SetAttributes(p, attrs);
        }

        public LiStreamAttribute getAttributes(string name)
        {
            // Only Hidden and System are carried over; every other file attribute is reported as
            // Normal.
            var r= LiStreamAttribute.Normal;
            var fa = File.GetAttributes(Path.Combine(path, name));
            if (fa.HasFlag(FileAttributes.Hidden))
                r|=LiStreamAttribute.Hidden;
            if (fa.HasFlag(FileAttributes.System))
                r |= LiStreamAttribute.System;
            return r;
        }

        public string[] getAllStorageNames()
        {
            // Full paths are reduced to bare names so they can be passed back to openStorage or
            // removeStorage.
            var allDirs = Directory.GetDirectories(path);
            string[] dirArray = new string[allDirs.Length];
            for (int i = 0; i < dirArray.Length; i++)
                dirArray[i] = LiPath.getFileName(allDirs[i]);
            
            return dirArray;
        }

        public string[] getAllStreamNames()
        {
            var allFiles = Directory.GetFiles(path);
            var fileArray = new string[allFiles.Length];
            for (int i = 0; i < fileArray.Length; i++)
                fileArray[i] = LiPath.getFileName(allFiles[i]);

            return fileArray;
        }
    }
}
