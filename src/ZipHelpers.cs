/*
 * Wraps DotNetZip archive work: extracting all entries to a folder, reading one text or binary
 * entry into memory, listing entry names, zipping a folder and appending files. Each public method
 * checks its arguments, adds the long-path prefix to file-system paths and opens the archive in a
 * using block. Each catches any exception, logs a warning and returns false or null instead of
 * throwing. Entry names inside the archive use forward slashes, so lookups convert backslashes to
 * them and listings convert them back. GetEntryDestinationPath keeps full extraction inside the
 * target folder by rejecting entries whose resolved path leaves it.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Ionic.Zip;

    public static class ZipHelpers
    {
        #region Public Methods

        public static Boolean ExtractToDirectory(String zipFilePath, String directoryPath)
        {
            try
            {
                // The argument checks sit inside the try, so if they throw, the catch below turns
                // that into a logged false.
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                directoryPath.CheckNullOrEmptyArgument(nameof(directoryPath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                directoryPath = IoHelpers.AppendLongPathPrefix(directoryPath);

                using(var zipFile = ZipFile.Read(zipFilePath))
                {
                    foreach(var zipEntry in zipFile)
                    {
                        // The destination is resolved before extracting, so an entry such as
                        // '../x.txt' throws here and stops the loop, while entries already written
                        // stay on disk. The same path names the file to delete in the retry below.
                        var otherwisePath = GetEntryDestinationPath(directoryPath, zipEntry.FileName);

                        try
                        {
                            zipEntry.Extract(directoryPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                        catch
                        {
                            // Overwriting certain existing files may fail, so retry extracting
                            // after deleting the destination file first.
                            IoHelpers.DeleteFile(otherwisePath);
                            // A second failure is not caught here and ends the whole extraction
                            // through the outer catch.
                            zipEntry.Extract(directoryPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                Tracer.Warning(ex, $"Cannot extract '{zipFilePath}' to '{directoryPath}' directory");
                return false;
            }
        }

        public static String ExtractTextFile(String zipFilePath, String textFilePath)
        {
            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                textFilePath.CheckNullOrEmptyArgument(nameof(textFilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                // Entry names in the archive use forward slashes, so 'docs\readme.txt' becomes
                // 'docs/readme.txt' before matching.
                textFilePath = textFilePath.Replace('\\', '/');

                using(var zipFile = ZipFile.Read(zipFilePath))
                {
                    // The first entry whose name ends with the given path wins, so 'readme.txt'
                    // also matches 'docs/readme.txt', and archive order decides between several
                    // matches.
                    var zipEntry = zipFile.FirstOrDefault(e => e.FileName.EndsWithNoCase(textFilePath));
                    if(zipEntry == null)
                    {
                        Tracer.Warning($"Cannot find '{textFilePath}' text file in '{zipFilePath}'");
                        return null;
                    }

                    using(var memoryStream = new MemoryStream())
                    using(var streamReader = new StreamReader(memoryStream))
                    {
                        zipEntry.Extract(memoryStream);
                        // Extract leaves the stream at its end, so without this rewind ReadToEnd
                        // would return an empty string.
                        memoryStream.Position = 0;

                        var content = streamReader.ReadToEnd();
                        return content;
                    }
                }
            }
            catch(Exception ex)
            {
                Tracer.Warning(ex, $"Cannot extract '{textFilePath}' text file from '{zipFilePath}'");
                return null;
            }
        }

        public static Byte[] ExtractBinaryFile(String zipFilePath, String binaryfilePath)
        {
            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));
                binaryfilePath.CheckNullOrEmptyArgument(nameof(binaryfilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                binaryfilePath = binaryfilePath.Replace('\\', '/');

                using(var zipFile = ZipFile.Read(zipFilePath))
                {
                    var zipEntry = zipFile.FirstOrDefault(e => e.FileName.EndsWithNoCase(binaryfilePath));
                    if(zipEntry == null)
                    {
                        Tracer.Warning($"Cannot find '{binaryfilePath}' text file in '{zipFilePath}'");
                        return null;
                    }

                    using(var memoryStream = new MemoryStream())
                    {
                        zipEntry.Extract(memoryStream);

                        // ToArray copies the whole buffer whatever the current position is, so no
                        // rewind is needed here.
                        var binaryfile = memoryStream.ToArray();
                        return binaryfile;
                    }
                }
            }
            catch(Exception ex)
            {
                Tracer.Warning(ex, $"Cannot extract '{binaryfilePath}' binary file from '{zipFilePath}'");
                return null;
            }
        }

        public static List<String> GetFileNames(String zipFilePath)
        {
            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);

                var fileNames = new List<String>();

                using(var zipFile = ZipFile.Read(zipFilePath))
                {
                    foreach(var item in zipFile)
                    {
                        // Directory entries are skipped so only files are listed, and separators
                        // are turned back to backslashes, so 'a/b.txt' becomes 'a\b.txt'.
                        if(!item.IsDirectory)
                        {
                            fileNames.Add(item.FileName.Replace('/', '\\'));
                        }
                    }
                }

                // An archive with no files yields an empty list, which callers can tell apart from
                // the null returned on failure.
                return fileNames;
            }
            catch(Exception ex)
            {
                Tracer.Warning(ex, $"Cannot get file names from '{zipFilePath}'");
                return null;
            }
        }

        public static Boolean ZipDirectory(String zipFilePath, String directoryPath, Boolean includeRootDirectory)
        {
            try
            {
                zipFilePath.CheckNullOrEmptyArgument(nameof(zipFilePath));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);

                using(var zipFile = new ZipFile())
                {
                    // With the root included, 'C:\data\logs' is stored under 'logs/' inside the
                    // archive; otherwise its contents sit at the archive root.
                    if(includeRootDirectory)
                    {
                        var directoryName = Path.GetFileName(directoryPath);
                        zipFile.AddDirectory(directoryPath, directoryName);
                    }
                    else
                    {
                        zipFile.AddDirectory(directoryPath);
                    }

                    zipFile.Save(zipFilePath);
                }

                return true;
            }
            catch(Exception ex)
            {
                Tracer.Warning(ex, $"Cannot zip directory '{directoryPath}' to '{zipFilePath}'");
                return false;
            }
        }

        public static Boolean AddFilesToExistingZipArchive(String zipFilePath, IEnumerable<String> filePathsToAdd)
            => AddFilesToExistingZipArchive(zipFilePath, filePathsToAdd, String.Empty);

        public static Boolean AddFilesToExistingZipArchive(String zipFilePath, IEnumerable<String> filePathsToAdd, String directoryPathInArchive)
        {
            try
            {
                // Only null is checked here, while the other methods also reject empty paths.
                zipFilePath.CheckNullArgument(nameof(zipFilePath));
                filePathsToAdd.CheckNullArgument(nameof(filePathsToAdd));

                zipFilePath = IoHelpers.AppendLongPathPrefix(zipFilePath);
                filePathsToAdd = IoHelpers.AppendLongPathPrefix(filePathsToAdd);

                // The archive is read and then saved back to the same path, so it must already
                // exist; the new files are added under directoryPathInArchive.
                using(var zipFile = ZipFile.Read(zipFilePath))
                {
                    zipFile.AddFiles(filePathsToAdd, directoryPathInArchive);
                    zipFile.Save(zipFilePath);
                }

                return true;
            }
            catch(Exception ex)
            {
                Tracer.Warning(ex, $"Cannot add files '{(filePathsToAdd == null ? "null" : String.Join(", ", filePathsToAdd))}' to zip archive at path '{zipFilePath}'");
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves where an entry would land under directoryPath and returns that full path, or
        /// throws IOException when the path falls outside the folder.
        /// </summary>
        private static String GetEntryDestinationPath(String directoryPath, String entryName)
        {
            var fullDirectoryPath = Path.GetFullPath(directoryPath);
            // The trailing separator makes the prefix test exact: without it, 'C:\out' would also
            // accept 'C:\outside\f.txt'.
            if(!fullDirectoryPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullDirectoryPath += Path.DirectorySeparatorChar;
            }

            var destinationPath = Path.GetFullPath(Path.Combine(fullDirectoryPath, entryName.Replace('/', '\\')));
            // The comparison ignores case; for example, 'C:\out\' with the entry '../x.txt'
            // resolves to 'C:\x.txt' and throws.
            if(!destinationPath.StartsWith(fullDirectoryPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException($"Zip entry '{entryName}' is outside of the target directory '{directoryPath}'");
            }

            return destinationPath;
        }

        #endregion
    }
}
