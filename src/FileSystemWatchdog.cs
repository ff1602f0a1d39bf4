/*
 * Polls watched files and directories on a timer and raises FileChanged or DirectoryChanged when
 * one appears, disappears or differs from the snapshot taken at the previous check. Each watched
 * path is an item that records existence, last write time and attributes, plus the length for
 * files or a hash of entry names for directories. On each tick IsChanged compares a fresh FileInfo
 * or DirectoryInfo against that snapshot, refreshes the snapshot and reports Created, Modified or
 * Deleted. The item lists are shared between the timer thread and callers and are guarded by one
 * lock, and nothing is checked until StartWatching enables the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;

namespace Zalbevan
{
    public sealed class FileSystemWatchdog: IDisposable
    {
        /// <summary>
        /// Guards both item lists and is taken by every tick and by each add or remove call. List
        /// changes from other threads therefore wait until a running tick, including its event
        /// handlers, has finished.
        /// </summary>
        private readonly Object _lockObject = new Object();
        /// <summary>
        /// Items are kept unique by path under EqualsNoCase, so the tag given by the first add for
        /// a path is the one reported in events.
        /// </summary>
        private readonly List<FileSystemWatchdogFileItem> _fileItems = new List<FileSystemWatchdogFileItem>();
        private readonly List<FileSystemWatchdogDirectoryItem> _directoryItems = new List<FileSystemWatchdogDirectoryItem>();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads and keeps repeating until it
        /// is disabled. If a tick runs longer than the interval, the next one can start on another
        /// thread and waits on the lock.
        /// </summary>
        private readonly Timer _timer;
        public event EventHandler<FileSystemWatchdogEventArgs> FileChanged;
        public event EventHandler<FileSystemWatchdogEventArgs> DirectoryChanged;
        /// <summary>
        /// The interval goes straight to Timer, which rejects zero or negative values. The timer is
        /// created disabled, so no polling happens before StartWatching.
        /// </summary>
        public FileSystemWatchdog(Double intervalInMilliseconds)
        {
            this._timer = new Timer(intervalInMilliseconds);
            this._timer.Elapsed += this.TimerCallback;
        }
        /// <summary>
        /// Unsubscribes before disposing so the timer no longer calls back into this instance; the
        /// item lists are left as they are.
        /// </summary>
        public void Dispose()
        {
            this._timer.Elapsed -= this.TimerCallback;
            this._timer.Dispose();
        }
        public void StartWatching()
        {
            this._timer.Enabled = true;
        }
        /// <summary>
        /// Every item keeps its snapshot while stopped. Changes made in that time therefore show up
        /// as at most one event per item on the first tick after StartWatching; for example, a file
        /// written twice gives a single Modified.
        /// </summary>
        public void StopWatching()
        {
            this._timer.Enabled = false;
        }
        private void TimerCallback(Object sender, EventArgs eventArgs)
        {
            // Handlers are invoked while the lock is held. A handler that adds or removes items on
            // this thread re-enters the lock, so each tick walks a copy of the lists.
            lock (this._lockObject)
            {
                foreach (var fileItem in this._fileItems.ToArray())
                {
                    // IsChanged also refreshes the item's snapshot, so each change is reported
                    // once, and the event type comes back through the out parameter.
                    if (fileItem.IsChanged(out var eventType))
                    {
                        Tracer.Trace($"File changed ({eventType}): '{fileItem.Path}'");
                        // Within a tick, files are checked and reported before directories. The
                        // args carry the path as stored at add time and the tag from the first
                        // add.
                        this.FileChanged?.Invoke(this, new FileSystemWatchdogEventArgs(eventType, fileItem.Path, fileItem.Tag));
                    }
                }
                foreach (var directoryItem in this._directoryItems.ToArray())
                {
                    if (directoryItem.IsChanged(out var eventType))
                    {
                        Tracer.Trace($"Directory changed ({eventType}): '{directoryItem.Path}'");
                        this.DirectoryChanged?.Invoke(this, new FileSystemWatchdogEventArgs(eventType, directoryItem.Path, directoryItem.Tag));
                    }
                }
            }
        }
        /// <summary>
        /// Always returns true. A path already present keeps its existing item and tag. A new item
        /// takes its snapshot here, so a file that exists at add time raises no Created on the
        /// first tick, while a missing file raises Created once it appears.
        /// </summary>
        public Boolean AddFile(String filePath, Object tag = null)
        {
            lock (this._lockObject)
            {
                Tracer.Trace($"Adding file for watching: '{filePath}'");
                if (this._fileItems.Exists(p => p.Path.EqualsNoCase(filePath)))
                {
                    Tracer.Warning("File already in the list");
                    return true;
                }
                var fileItem = new FileSystemWatchdogFileItem(filePath, tag);
                this._fileItems.Add(fileItem);
                Tracer.Trace("Added file for watching");
                return true;
            }
        }
        /// <summary>
        /// Returns false only when no item matches, using the same EqualsNoCase check as AddFile.
        /// </summary>
        public Boolean RemoveFile(String filePath)
        {
            lock (this._lockObject)
            {
                Tracer.Trace($"Removing file for watching: '{filePath}'");
                var fileItem = this._fileItems.Find(p => p.Path.EqualsNoCase(filePath));
                if (fileItem == null)
                {
                    Tracer.Warning("File not found in the list");
                    return false;
                }
                this._fileItems.Remove(fileItem);
                Tracer.Trace("Removed file for watching");
                return true;
            }
        }
        /// <summary>
        /// Returns true even when the list is already empty.
        /// </summary>
        public Boolean RemoveAllFiles()
        {
            lock (this._lockObject)
            {
                Tracer.Trace("Removing all files for watching");
                this._fileItems.Clear();
                Tracer.Trace("Removed all files for watching");
                return true;
            }
        }
        /// <summary>
        /// Follows the same rules as AddFile. The item's constructor also enumerates the folder to
        /// take its first hash while the lock is held.
        /// </summary>
        public Boolean AddDirectory(String directoryPath, Object tag = null)
        {
            lock (this._lockObject)
            {
                Tracer.Trace($"Adding directory for watching: '{directoryPath}'");
                if (this._directoryItems.Exists(p => p.Path.EqualsNoCase(directoryPath)))
                {
                    Tracer.Warning("Directory already in the list");
                    return true;
                }
                var directoryItem = new FileSystemWatchdogDirectoryItem(directoryPath, tag);
                this._directoryItems.Add(directoryItem);
                Tracer.Trace("Added directory for watching");
                return true;
            }
        }
        public Boolean RemoveDirectory(String directoryPath)
        {
            lock (this._lockObject)
            {
                Tracer.Trace($"Removing directory for watching: '{directoryPath}'");
                var directoryItem = this._directoryItems.Find(p => p.Path.EqualsNoCase(directoryPath));
                if (directoryItem == null)
                {
                    Tracer.Warning("Directory not found in the list");
                    return false;
                }
                this._directoryItems.Remove(directoryItem);
                Tracer.Trace("Removed directory for watching");
                return true;
            }
        }
        public Boolean RemoveAllDirectories()
        {
            lock (this._lockObject)
            {
                Tracer.Trace("Removing all directories for watching");
                this._directoryItems.Clear();
                Tracer.Trace("Removed all directories for watching");
                return true;
            }
        }
        /// <summary>
        /// Holds the snapshot shared by both item kinds. When the path is missing, Exists is false
        /// and the last write time and attributes are left as they were. They go unused then,
        /// because both subclasses check Exists before comparing.
        /// </summary>
        private abstract class FileSystemWatchdogItem
        {
            public FileSystemWatchdogItem(String path, Object tag)
            {
                this.Path = path;
                this.Tag = tag;
            }
            public String Path { get; }
            public Object Tag { get; }
            public abstract Boolean IsChanged(out FileSystemWatchdogEventType eventType);
            protected Boolean Exists { get; private set; }
            protected DateTime LastWriteTimeUtc { get; private set; }
            protected FileAttributes Attributes { get; private set; }
            /// <summary>
            /// Compares only write time and attributes; the subclasses add the length check for
            /// files and the entry-name hash for directories.
            /// </summary>
            protected Boolean IsSame(FileSystemInfo fileSystemInfo)
            {
                return (this.LastWriteTimeUtc == fileSystemInfo.LastWriteTimeUtc) &&
                    (this.Attributes == fileSystemInfo.Attributes);
            }
            /// <summary>
            /// A null argument counts as missing, which is how the subclasses record a deletion.
            /// Returns the new Exists value so callers know whether to read the length or the hash.
            /// </summary>
            protected Boolean UpdateItemInfo(FileSystemInfo fileSystemInfo)
            {
                if ((fileSystemInfo?.Exists) == true)
                {
                    this.Exists = true;
                    this.LastWriteTimeUtc = fileSystemInfo.LastWriteTimeUtc;
                    this.Attributes = fileSystemInfo.Attributes;
                }
                else
                {
                    this.Exists = false;
                }
                return this.Exists;
            }
        }
        private class FileSystemWatchdogDirectoryItem: FileSystemWatchdogItem
        {
            /// <summary>
            /// Hash of the sorted names of the folder's direct entries, set to 0 while the folder
            /// is missing.
            /// </summary>
            private UInt64 _hash = 0;
            public FileSystemWatchdogDirectoryItem(String path, Object tag):
                base(path, tag)
            {
                var directoryInfo = new DirectoryInfo(path);
                this.UpdateDirectoryInfo(directoryInfo);
            }
            /// <summary>
            /// Four cases follow from old and new existence. Present then present gives Modified
            /// when the write time, the attributes or the entry names differ. Present then gone
            /// gives Deleted, gone then present gives Created, and gone then gone reports nothing.
            /// </summary>
            public override Boolean IsChanged(out FileSystemWatchdogEventType eventType)
            {
                eventType = FileSystemWatchdogEventType.None;
                var directoryInfo = new DirectoryInfo(this.Path);
                if (this.Exists)
                {
                    if (directoryInfo.Exists)
                    {
                        // The hash is only recomputed, by enumerating the folder, when the cheaper
                        // timestamp and attribute check passes. A folder that cannot be read, or is
                        // gone since the check above, keeps its snapshot until the next tick.
                        try
                        {
                            if (this.IsSame(directoryInfo) &&
                                (this._hash == this.GetHash(directoryInfo)))
                            {
                                return false;
                            }
                        }
                        catch (Exception exc)
                        {
                            Tracer.Warning(exc, $"Cannot read directory '{this.Path}'");
                            return false;
                        }
                        this.UpdateDirectoryInfo(directoryInfo);
                        eventType = FileSystemWatchdogEventType.Modified;
                        return true;
                    }
                    else
                    {
                        this.UpdateDirectoryInfo(null);
                        eventType = FileSystemWatchdogEventType.Deleted;
                        return true;
                    }
                }
                if (directoryInfo.Exists)
                {
                    this.UpdateDirectoryInfo(directoryInfo);
                    eventType = FileSystemWatchdogEventType.Created;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// If enumerating the folder throws, UpdateItemInfo has already stored the new
            /// existence, time and attributes, while _hash keeps its earlier value; the error is
            /// only logged.
            /// </summary>
            private void UpdateDirectoryInfo(DirectoryInfo directoryInfo)
            {
                try
                {
                    this._hash = this.UpdateItemInfo(directoryInfo) ? this.GetHash(directoryInfo) : 0;
                }
                catch (Exception exc)
                {
                    Tracer.Warning(exc, $"Cannot update directory info for '{directoryInfo?.FullName}'");
                }
            }
            /// <summary>
            /// Only direct children are enumerated, so among entries only adding, removing or
            /// renaming a direct child changes the hash. Sorting makes the result independent of
            /// enumeration order: entries b.txt and a.txt give the string a.txt|b.txt.
            /// </summary>
            private UInt64 GetHash(DirectoryInfo directoryInfo)
            {
                var list = new List<String>();
                foreach (var fileSystemInfo in directoryInfo.EnumerateFileSystemInfos())
                {
                    list.Add(fileSystemInfo.Name);
                }
                list.Sort();
                var image = String.Join("|", list);
                return image.GetKnuthHash();
            }
        }
        private class FileSystemWatchdogFileItem: FileSystemWatchdogItem
        {
            /// <summary>
            /// File length at the last snapshot, or -1 while the file is missing.
            /// </summary>
            private Int64 _size = -1;
            public FileSystemWatchdogFileItem(String path, Object tag):
                base(path, tag)
            {
                var fileInfo = new FileInfo(path);
                this.UpdateFileInfo(fileInfo);
            }
            /// <summary>
            /// Each call builds a new FileInfo, so Exists and Length reflect the file now rather
            /// than values cached by an earlier FileInfo. The present-to-present check adds length
            /// to time and attributes: a file growing from 100 to 120 bytes with an unchanged
            /// timestamp still reports Modified.
            /// </summary>
            public override Boolean IsChanged(out FileSystemWatchdogEventType eventType)
            {
                eventType = FileSystemWatchdogEventType.None;
                var fileInfo = new FileInfo(this.Path);
                if (this.Exists)
                {
                    if (fileInfo.Exists)
                    {
                        if ((this._size == fileInfo.Length) && this.IsSame(fileInfo))
                        {
                            return false;
                        }
                        this.UpdateFileInfo(fileInfo);
                        eventType = FileSystemWatchdogEventType.Modified;
                        return true;
                    }
                    else
                    {
                        this.UpdateFileInfo(null);
                        eventType = FileSystemWatchdogEventType.Deleted;
                        return true;
                    }
                }
                if (fileInfo.Exists)
                {
                    this.UpdateFileInfo(fileInfo);
                    eventType = FileSystemWatchdogEventType.Created;
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Length is read only when UpdateItemInfo reports the file present. A read error
            /// leaves _size at its earlier value and is logged.
            /// </summary>
            private void UpdateFileInfo(FileInfo fileInfo)
            {
                try
                {
                    this._size = this.UpdateItemInfo(fileInfo) ? fileInfo.Length : -1;
                }
                catch (Exception exc)
                {
                    Tracer.Warning(exc, $"Cannot update file info for '{fileInfo?.FullName}'");
                }
            }
        }
    }
    /// <summary>
    /// Used for both file and directory events, so FilePath holds a directory path when
    /// DirectoryChanged is raised.
    /// </summary>
    public class FileSystemWatchdogEventArgs: EventArgs
    {
        public FileSystemWatchdogEventArgs(FileSystemWatchdogEventType eventType, String filePath, Object tag)
        {
            this.EventType = eventType;
            this.FilePath = filePath;
            this.Tag = tag;
        }
        public FileSystemWatchdogEventType EventType { get; }
        public String FilePath { get; }
        public Object Tag { get; }
    }
}
