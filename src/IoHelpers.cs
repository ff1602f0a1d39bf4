namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// File operations that log a warning and report failure as false or null instead of throwing.
    /// Writes create the missing folders first.
    /// </summary>
    public static class IoHelpers
    {
        private const String LongPathPrefix = @"\\?\";

        /// <summary>
        /// Lets Windows paths go past MAX_PATH; other systems have no such limit and keep the path.
        /// </summary>
        public static String AppendLongPathPrefix(String path)
        {
            // Left unchanged when not on Windows, when empty, when already prefixed, or when
            // relative, since a relative path cannot take the prefix.
            if (!Helpers.IsWindows() || String.IsNullOrEmpty(path) || path.StartsWith(LongPathPrefix) || !Path.IsPathRooted(path))
            {
                return path;
            }

            // @"\\server\share\a.txt" becomes @"\\?\UNC\server\share\a.txt", and @"C:\a.txt"
            // becomes @"\\?\C:\a.txt".
            return path.StartsWith(@"\\") ? LongPathPrefix + @"UNC\" + path.Substring(2) : LongPathPrefix + path;
        }

        /// <summary>
        /// ToList runs the conversion once, so enumerating the result again repeats nothing.
        /// </summary>
        public static IEnumerable<String> AppendLongPathPrefix(IEnumerable<String> paths) => paths.Select(AppendLongPathPrefix).ToList();

        public static Boolean WriteBinaryFile(String filePath, Byte[] bytes) => TryExecute(() => File.WriteAllBytes(filePath, bytes), filePath, true);

        public static Byte[] ReadBinaryFile(String filePath)
        {
            Byte[] bytes = null;
            // null only on failure. An empty file gives an empty array.
            return TryExecute(() => bytes = File.ReadAllBytes(filePath), filePath, false) ? bytes : null;
        }

        public static Boolean WriteTextFile(String filePath, String text) => TryExecute(() => File.WriteAllText(filePath, text), filePath, true);

        public static String ReadTextFile(String filePath)
        {
            String text = null;
            // null only on failure. An empty file gives an empty string.
            return TryExecute(() => text = File.ReadAllText(filePath), filePath, false) ? text : null;
        }

        public static Boolean AppendTextFile(String filePath, String text) => TryExecute(() => File.AppendAllText(filePath, text), filePath, true);

        /// <summary>
        /// Creates the file, or cuts an existing one to zero bytes.
        /// </summary>
        public static Boolean CreateEmptyFile(String filePath) => TryExecute(() => File.WriteAllBytes(filePath, new Byte[0]), filePath, true);

        /// <summary>
        /// A failure is logged against the target path, whose folder is created first.
        /// </summary>
        public static Boolean CopyFile(String sourceFilePath, String targetFilePath, Boolean overwrite) => TryExecute(() => File.Copy(sourceFilePath, targetFilePath, overwrite), targetFilePath, true);

        public static Boolean EnsureFileDirectoryExists(String filePath) => EnsureDirectoryExists(Path.GetDirectoryName(filePath));

        /// <summary>
        /// An existing folder returns true without touching the file system further.
        /// </summary>
        public static Boolean EnsureDirectoryExists(String directoryPath) => Directory.Exists(directoryPath) || CreateDirectory(directoryPath);

        /// <summary>
        /// Passes false because the path is the folder itself. True would create only its parent
        /// and treat the folder as a file name.
        /// </summary>
        public static Boolean CreateDirectory(String directoryPath) => TryExecute(() => Directory.CreateDirectory(directoryPath), directoryPath, false);

        /// <summary>
        /// A missing folder counts as success. The delete is recursive.
        /// </summary>
        public static Boolean DeleteDirectory(String directoryPath) => !Directory.Exists(directoryPath) || TryExecute(() => Directory.Delete(directoryPath, true), directoryPath, false);

        /// <summary>
        /// A missing file counts as success.
        /// </summary>
        public static Boolean DeleteFile(String filePath) => !File.Exists(filePath) || TryExecute(() => File.Delete(filePath), filePath, false);

        /// <summary>
        /// True for a junction or symbolic link, which a folder walk must not follow, and for a
        /// folder whose attributes cannot be read.
        /// </summary>
        public static Boolean IsDirectoryJunctionOrAccessError(String directoryPath)
        {
            try
            {
                return new DirectoryInfo(directoryPath).Attributes.HasFlag(FileAttributes.ReparsePoint);
            }
            catch (Exception ex)
            {
                Tracer.Verbose(ex, $"Cannot access directory '{directoryPath}'");
                // True on error, so a folder walk skips what it cannot read instead of failing.
                return true;
            }
        }

        private static Boolean TryExecute(Action action, String path, Boolean createFileDirectory)
        {
            try
            {
                // A bare file name has no folder to create.
                var directoryPath = Path.GetDirectoryName(path);
                if (createFileDirectory && !String.IsNullOrEmpty(directoryPath))
                {
                    // CreateDirectory does nothing when the folder exists, so a write into an
                    // existing folder costs no extra step.
                    Directory.CreateDirectory(directoryPath);
                }

                action();
                return true;
            }
            catch (Exception ex)
            {
                // Every exception becomes false plus a warning. Callers never see the exception
                // type.
                Tracer.Warning(ex, $"File operation failed on '{path}'");
                return false;
            }
        }
    }
}
