using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Symeza.Sync.IO
{
    /// <summary>
    /// The one place where entries are deleted and moved and where creation times are read and
    /// set. Off Windows there is no creation time to set (Mono ignores a set and reads the last-write
    /// time), so there it is kept in the user extended attribute "user.creationtime" (ticks), which
    /// stays with the file through edits in place and renames.
    /// </summary>
    internal static class DirFile
    {
        const string CreationTimeAttribute = "user.creationtime";
        static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Set inside Explorer: creation times are only read there, a missing one is not assigned.
        /// </summary>
        internal static bool ReadOnly;

        /// <summary>
        /// 0 on success, as RecycleBin.DeleteFiles; off Windows (no recycle bin) the entry is deleted
        /// directly.
        /// </summary>
        internal static int Delete(FileSystemType type, string fullName)
        {
            if (IsWindows)
                return RecycleBin.DeleteFiles(fullName);
            if (type == FileSystemType.Directory)
                Directory.Delete(fullName, true);
            else
                File.Delete(fullName);
            return 0;
        }

        /// <summary>
        /// Creates the target's folder. The moved entry keeps its creation time, so its id.
        /// </summary>
        internal static FileData Move(FileSystemType type, string source, string destination)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            if (type == FileSystemType.Directory)
            {
                Directory.Move(source, destination);
                return new FileData(new DirectoryInfo(destination));
            }
            File.Move(source, destination);
            return new FileData(new FileInfo(destination));
        }

        /// <summary>
        /// Off Windows an entry read for the first time is given its last-write time as creation
        /// time (kept, unless ReadOnly).
        /// </summary>
        internal static DateTime GetCreationTimeUtc(FileSystemType type, string fullName)
        {
            if (IsWindows)
                return type == FileSystemType.Directory ? Directory.GetCreationTimeUtc(fullName) : File.GetCreationTimeUtc(fullName);

            var buffer = new byte[32];
            var length = getxattr(fullName, CreationTimeAttribute, buffer, (UIntPtr)buffer.Length).ToInt64();
            long ticks;
            if (length > 0 && long.TryParse(Encoding.ASCII.GetString(buffer, 0, (int)length), NumberStyles.None, CultureInfo.InvariantCulture, out ticks))
                return new DateTime(ticks, DateTimeKind.Utc);

            var time = type == FileSystemType.Directory ? Directory.GetLastWriteTimeUtc(fullName) : File.GetLastWriteTimeUtc(fullName);
            if (!ReadOnly)
                SetAttribute(fullName, time);
            return time;
        }

        internal static void SetCreationTimeUtc(FileSystemType type, string fullName, DateTime creationTimeUtc)
        {
            if (IsWindows)
            {
                if (type == FileSystemType.Directory)
                    Directory.SetCreationTimeUtc(fullName, creationTimeUtc);
                else
                    File.SetCreationTimeUtc(fullName, creationTimeUtc);
            }
            else if (!SetAttribute(fullName, creationTimeUtc))
                throw new IOException(string.Format("Cannot set the creation time of {0} (errno {1})", fullName, Marshal.GetLastWin32Error()));
        }

        static bool SetAttribute(string fullName, DateTime time)
        {
            var value = Encoding.ASCII.GetBytes(time.Ticks.ToString(CultureInfo.InvariantCulture));
            return setxattr(fullName, CreationTimeAttribute, value, (UIntPtr)value.Length, 0) == 0;
        }

        [DllImport("libc", SetLastError = true)]
        static extern IntPtr getxattr(string path, string name, byte[] value, UIntPtr size);

        [DllImport("libc", SetLastError = true)]
        static extern int setxattr(string path, string name, byte[] value, UIntPtr size, int flags);
    }
}
