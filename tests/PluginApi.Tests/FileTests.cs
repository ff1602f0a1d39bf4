namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Text;
    using SkiaSharp;
    using Xunit;

    public class FileTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own directory, removed in Dispose.
        /// </summary>
        private readonly TemporaryDirectory _directory = new TemporaryDirectory();

        public void Dispose() => this._directory.Dispose();

        [Fact]
        public void TemporaryDirectoryIsDeletedUnlessDetached()
        {
            var deleted = new TemporaryDirectory();
            Assert.True(deleted.WriteAllText("a.txt", "a"));
            Assert.True(File.Exists(deleted.MakeFilePath("a.txt")));
            deleted.Dispose();
            // Dispose removes the directory together with the file in it.
            Assert.False(Directory.Exists(deleted.DirectoryPath));

            var detached = new TemporaryDirectory();
            detached.Detach();
            detached.Dispose();
            Assert.True(Directory.Exists(detached.DirectoryPath));
            // A detached directory outlives Dispose, so the test removes it itself.
            Directory.Delete(detached.DirectoryPath);
        }

        [Fact]
        public void ZipHelpersZipListAndExtract()
        {
            var source = this._directory.CreateDirectory("logs");
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllBytes(Path.Combine(source, "sub", "b.bin"), new Byte[] { 1, 2, 3 });
            var zipPath = this._directory.MakeFilePath("logs.zip");

            // true keeps the base folder name, so entries start with "logs\" and use backslashes.
            Assert.True(ZipHelpers.ZipDirectory(zipPath, source, true));
            Assert.Equal(new[] { "logs\\a.txt", "logs\\sub\\b.bin" }, ZipHelpers.GetFileNames(zipPath).OrderBy(n => n));
            // The entry is found by "a.txt" without the "logs\" prefix.
            Assert.Equal("first", ZipHelpers.ExtractTextFile(zipPath, "a.txt"));
            Assert.Equal(new Byte[] { 1, 2, 3 }, ZipHelpers.ExtractBinaryFile(zipPath, "sub\\b.bin"));
            // A missing entry gives null.
            Assert.Null(ZipHelpers.ExtractTextFile(zipPath, "missing.txt"));

            var target = this._directory.CreateDirectory("out");
            Assert.True(ZipHelpers.ExtractToDirectory(zipPath, target));
            // Extraction recreates the logs folder under the target.
            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "logs", "a.txt")));
        }

        [Fact]
        public void FileSystemWatchdogReportsCreatedModifiedDeleted()
        {
            var filePath = this._directory.MakeFilePath("watched.txt");
            var events = new BlockingCollection<FileSystemWatchdogEventType>();
            using (var watchdog = new FileSystemWatchdog(20))
            {
                watchdog.FileChanged += (s, e) => events.Add(e.EventType);
                watchdog.AddFile(filePath);
                // The file does not exist yet when it is added, so its first write is reported as
                // Created.
                watchdog.StartWatching();

                // Each change is awaited before the next; a write seen half done adds a Modified.
                Boolean WaitFor(FileSystemWatchdogEventType expected)
                {
                    while (events.TryTake(out var eventType, 5000))
                    {
                        if (eventType == expected)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                File.WriteAllText(filePath, "a");
                Assert.True(WaitFor(FileSystemWatchdogEventType.Created));
                File.AppendAllText(filePath, "bc");
                Assert.True(WaitFor(FileSystemWatchdogEventType.Modified));
                File.Delete(filePath);
                Assert.True(WaitFor(FileSystemWatchdogEventType.Deleted));
            }
        }

        [Fact]
        public void ConfigurationFileSavesAndLoadsGroups()
        {
            var filePath = this._directory.MakeFilePath("settings.ini");
            var written = new ConfigurationFile(filePath);
            written.SetString("Window", "Title", "Main");
            written.SetInt32("Window", "Width", 640);
            written.SetBoolean("Audio", "Muted", true);

            var read = new ConfigurationFile(filePath);
            Assert.True(read.Load());
            // Group and key names match without case.
            Assert.Equal("Main", read.GetString("window", "title", null));
            Assert.Equal(640, read.GetInt32("Window", "Width", 0));
            Assert.True(read.GetBoolean("Audio", "Muted", false));
            // "Muted" holds a boolean, not a number, so the default 7 comes back.
            Assert.Equal(7, read.GetInt32("Audio", "Muted", 7));
            // Each Set writes the file at once, with no save call. Audio comes first although
            // Window was set first.
            Assert.StartsWith("[Audio]", File.ReadAllText(filePath));

            // A set on the instance that loaded the file is written through as well.
            read.SetString("window", "Height", "480");
            var again = new ConfigurationFile(filePath);
            Assert.True(again.Load());
            Assert.Equal("480", again.GetString("Window", "Height", null));
        }

        [Fact]
        public void SimpleEncryptionAndXorFileStreamRoundTrip()
        {
            var textPath = this._directory.MakeFilePath("secret.bin");
            Assert.True(SimpleEncryption.WriteToFile("secret text", textPath));
            Assert.NotEqual("secret text", File.ReadAllText(textPath));
            Assert.Equal("secret text", SimpleEncryption.ReadStringFromFile(textPath));

            var data = Encoding.UTF8.GetBytes("{\"a\":1}");
            var xorPath = this._directory.MakeFilePath("log.json");
            using (var stream = new XorFileStream(xorPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(data, 0, data.Length);
            }
            Assert.NotEqual(data, File.ReadAllBytes(xorPath));
            var read = new Byte[data.Length];
            using (var stream = new XorFileStream(xorPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(data.Length, stream.Read(read, 0, read.Length));
            }
            Assert.Equal(data, read);
            // Only Read or Write is accepted; ReadWrite is refused.
            Assert.Throws<ArgumentException>(() => new XorFileStream(xorPath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read));
        }

        [Fact]
        public void PluginImageLibraryReaderReadsALibrary()
        {
            var png = ImageTests.MakeImage(SKEncodedImageFormat.Png, 4, 4, SKColors.Blue);
            var libraryPath = this._directory.MakeFilePath("Test.lib");
            File.WriteAllBytes(libraryPath, MakeLibrary("80x80?icons?a.png", png, 0x5A));

            var reader = new PluginImageLibraryReader();
            Assert.True(reader.Read(libraryPath));
            // The entry stored as 80x80?icons?a.png is found for Width90 by the slash path.
            // Width60 has no entry.
            Assert.Equal(png, reader.GetImageBytes(PluginImageSize.Width90, "icons/a.png"));
            Assert.Null(reader.GetImageBytes(PluginImageSize.Width60, "icons/a.png"));
            // The listed name keeps the stored separators and drops the size prefix.
            Assert.Equal("icons?a.png", reader.GetImageEntries(PluginImageSize.Width90).Single().ImageName);

            // A changed byte breaks the hash, and the library is refused.
            var bytes = File.ReadAllBytes(libraryPath);
            // Flipping one bit of the last byte changes content covered by the hash.
            bytes[bytes.Length - 1] ^= 1;
            File.WriteAllBytes(libraryPath, bytes);
            Assert.False(reader.Read(libraryPath));
        }

        // Header (size, hash of the rest, count at 16), the table at 32, then one entry.
        private static Byte[] MakeLibrary(String path, Byte[] data, Byte xor)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // The first 16 bytes stay zero until the size and hash are filled in at the end.
                writer.Write(new Byte[16]);
                writer.Write(1U);
                writer.Write(new Byte[12]);
                writer.Write(path.GetKnuthHash());
                // The entry starts at 44, directly after this table row.
                writer.Write(44U);
                // A copy is masked so the caller's png stays plain for the comparison after
                // reading.
                var masked = (Byte[])data.Clone();
                masked.Xor(xor);
                var pathBytes = Encoding.ASCII.GetBytes(path);
                pathBytes.Xor(xor);
                // The mask byte is stored with the entry so the reader can unmask both the data
                // and the path.
                writer.Write(xor);
                writer.Write((UInt32)masked.Length);
                writer.Write(masked);
                writer.Write((UInt32)pathBytes.Length);
                writer.Write(pathBytes);
                writer.Flush();
                // The hash covers everything from byte 12 on. It must follow Flush and come before
                // the size and hash are written over the header.
                stream.Position = 12;
                var hash = stream.GetKnuthHash();
                stream.Position = 0;
                // Rewrites the start of the header: total length first, then the hash.
                writer.Write((UInt32)stream.Length);
                writer.Write(hash);
                return stream.ToArray();
            }
        }

        [Fact]
        public void EmbeddedResourcesReadAndExtract()
        {
            var resourceName = EmbeddedResources.FindFile("hello.txt");
            Assert.Equal("hello resource", EmbeddedResources.ReadTextFile(resourceName));
            var extracted = typeof(FileTests).Assembly.ExtractFileToDirectory(resourceName, this._directory.DirectoryPath);
            Assert.Equal("hello resource", File.ReadAllText(extracted));
            Assert.Equal("hello.txt", Path.GetFileName(extracted));
            // A missing resource throws instead of returning null.
            Assert.Throws<FileNotFoundException>(() => EmbeddedResources.GetStream("missing.txt"));

            // This is the product's own placeholder image, 80 pixels wide.
            var placeholder = typeof(BitmapImage).Assembly.ReadImage("Zalbevan.Drawing.BitmapImageFormatNotSupported.png");
            Assert.Equal(80, placeholder.Width);
        }

        [Fact]
        public void AppleScriptFileUnderTheHomeFolderIsFound()
        {
            // A file that is found goes on to the native library, which is missing here.
            var name = $"zlbv{Guid.NewGuid():N}.scpt";
            // The file is placed in the home folder so that "~/" resolves to it; the unique name
            // keeps it clear of existing files.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name);
            File.WriteAllText(path, "");
            var listener = new System.Diagnostics.TextWriterTraceListener(new StringWriter());
            System.Diagnostics.Trace.Listeners.Add(listener);
            // Tracing must be on for the failure message to reach the listener. The finally block
            // restores the shared Trace state for other tests.
            Tracer.EnableTracing(true);
            try
            {
                Assert.False(AppleScript.TryRunFromFile("~/" + name));
                Assert.Contains("Failed to run AppleScript", listener.Writer.ToString());
            }
            finally
            {
                Tracer.EnableTracing(false);
                System.Diagnostics.Trace.Listeners.Remove(listener);
                File.Delete(path);
            }
        }
    }
}
