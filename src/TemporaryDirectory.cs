/*
 * Creates a folder with a random name under the system temp path and removes it again through
 * Delete, Dispose or the finalizer, unless Detach was called first. Every helper resolves names
 * against that folder through MakeFilePath, so files and subfolders are created, written and
 * copied inside it. Copies run in both directions: single files, matching top-level files, or
 * whole trees through one shared recursive walker. Failures while deleting are logged as warnings
 * instead of being thrown.
 */
namespace Zalbevan
{
    using System;
    using System.IO;

    [System.Diagnostics.DebuggerDisplay("Name {this.DirectoryInfo.Name} FullName {this.DirectoryInfo.FullName}")]
    public class TemporaryDirectory : IDisposable
    {
        public DirectoryInfo DirectoryInfo { get; }

        public String DirectoryPath => this.DirectoryInfo.FullName;

        /// <summary>
        /// Once Detach sets this, Delete leaves the folder on disk; nothing in this class clears it
        /// again.
        /// </summary>
        private Boolean _isDetached = false;

        /// <summary>
        /// Guards Dispose so the deletion runs at most once, whether it is reached from Dispose or
        /// from the finalizer.
        /// </summary>
        private Boolean _isDisposed = false;

        public TemporaryDirectory()
        {
            String dirPath;
            // Retries with a fresh random name until it finds one that does not exist yet; the
            // existence check and the creation are separate steps.
            while (true)
            {
                dirPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (Directory.Exists(dirPath))
                {
                    continue; // random name is very unlikely to have duplicates, but nobody knows...
                }

                dirPath = IoHelpers.AppendLongPathPrefix(dirPath);
                IoHelpers.CreateDirectory(dirPath);
                this.DirectoryInfo = new DirectoryInfo(dirPath);
                break;
            }
        }

        public void Detach()
        {
            this._isDetached = true;
        }

        public void Delete()
        {
            // Exceptions raised while deleting are caught and logged as warnings, so Delete and
            // Dispose do not pass them on to the caller.
            try
            {
                if (this._isDetached)
                {
                    Tracer.Trace($"Directory is detached '{this.DirectoryPath}'");
                    return;
                }

                IoHelpers.DeleteDirectory(this.DirectoryPath);
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot delete directory '{this.DirectoryPath}'");
            }
        }

        public String GetTempFileName()
        {
            String tempFilePath;
            while (true)
            {
                // Builds the name from the lowercased GUID text as characters 0 to 7, a dot, then
                // characters 8 to 10; text starting 3f2a9c1e7b4d gives 3f2a9c1e.7b4. The loop
                // continues until it finds an unused name, then returns the path only if the empty
                // file was created, and otherwise null.
                String guid = Helpers.NewGuid().ToLowerInvariant();
                String fileName = guid.Substring(0, 8) + "." + guid.Substring(8, 3);
                tempFilePath = this.MakeFilePath(fileName);
                if (!File.Exists(tempFilePath))
                {
                    return IoHelpers.CreateEmptyFile(tempFilePath) ? tempFilePath : null;
                }
            }
        }

        public String CreateDirectory(String directoryName)
        {
            String directoryPath = this.MakeFilePath(directoryName);
            return IoHelpers.CreateDirectory(directoryPath) ? directoryPath : null;
        }

        public String MakeFilePath(String fileName)
        {
            return Path.Combine(this.DirectoryPath, fileName);
        }

        public String CopyFileFrom(String sourceFilePath)
        {
            // Only the source file name is kept, so two sources with the same name land on the
            // same target and the later copy overwrites the earlier one.
            String targetFilePath = this.MakeFilePath(Path.GetFileName(sourceFilePath));
            IoHelpers.CopyFile(sourceFilePath, targetFilePath, true);
            return targetFilePath;
        }

        public void CopyFilesFrom(String sourceDirectoryPath, String searchPattern = "*.*")
        {
            foreach (var filePath in Directory.EnumerateFiles(sourceDirectoryPath, searchPattern))
            {
                this.CopyFileFrom(filePath);
            }
        }

        public void CopyAllFrom(String sourceDirectoryPath)
        {
            this.CopyRecursively(new DirectoryInfo(sourceDirectoryPath), new DirectoryInfo(this.DirectoryPath));
        }

        /// <summary>
        /// Handles the subfolders of each level depth-first before that level's files, creates each
        /// target subfolder and overwrites existing target files. CopyAllFrom and CopyAllTo share
        /// it with the source and target roles swapped.
        /// </summary>
        private void CopyRecursively(DirectoryInfo sourceDirectory, DirectoryInfo targetDirectory)
        {
            foreach (DirectoryInfo sourceSubDirectory in sourceDirectory.EnumerateDirectories())
            {
                DirectoryInfo targetSubDirectory = targetDirectory.CreateSubdirectory(sourceSubDirectory.Name);
                this.CopyRecursively(sourceSubDirectory, targetSubDirectory); // recursion
            }

            foreach (FileInfo fileInfo in sourceDirectory.EnumerateFiles())
            {
                String targetFilePath = Path.Combine(targetDirectory.FullName, fileInfo.Name);
                IoHelpers.CopyFile(fileInfo.FullName, targetFilePath, true);
            }
        }

        public String CopyFileTo(String targetDirectoryPath, String sourceFileName)
        {
            String sourceFilePath = this.MakeFilePath(sourceFileName);
            String targetFilePath = Path.Combine(targetDirectoryPath, sourceFileName);
            IoHelpers.CopyFile(sourceFilePath, targetFilePath, true);
            return targetFilePath;
        }

        public void CopyFilesTo(String targetDirectoryPath, String searchPattern = "*.*")
        {
            DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(this.DirectoryPath);
            foreach (var fileInfo in sourceDirectoryInfo.EnumerateFiles(searchPattern))
            {
                this.CopyFileTo(targetDirectoryPath, fileInfo.Name);
            }
        }

        public void CopyAllTo(String targetDirectoryPath)
        {
            this.CopyRecursively(new DirectoryInfo(this.DirectoryPath), new DirectoryInfo(targetDirectoryPath));
        }

        public Boolean WriteAllText(String fileName, String text)
        {
            String filePath = this.MakeFilePath(fileName);
            bool result = IoHelpers.WriteTextFile(filePath, text);
            return result;
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (!this._isDisposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                }

                // Runs on both the disposing path and the finalizer path, because the folder lives
                // on disk rather than being a managed object.
                this.Delete();

                this._isDisposed = true;
            }
        }

        ~TemporaryDirectory()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Keeps the finalizer from calling Dispose(false) again once the folder has been
            // handled.
            GC.SuppressFinalize(this);
        }
    }
}
