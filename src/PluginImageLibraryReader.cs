/*
 * Reads a packed image library file. Test checks the header against the file's real length and a
 * hash. Read then loads a table that maps path hashes to entry offsets, and the lookup methods
 * reopen the file to read entries at those offsets. Each entry is a one-byte XOR key, a 4-byte
 * data length, the masked image bytes, then a 4-byte path length and the masked ASCII path. A
 * successful Read must come first, since the lookups depend on the stored path and offset table.
 */
namespace Zalbevan
{
    using System;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;

    public class PluginImageLibraryReader
    {
        /// <summary>
        /// Set only at the end of a successful Read; both lookup methods reopen the file at this
        /// path.
        /// </summary>
        private string _libraryFilePath;
        /// <summary>
        /// Maps the hash of a 'folder?file' path to the byte offset of that image's entry.
        /// </summary>
        private readonly Dictionary<UInt64, UInt32> _imageOffsets = new Dictionary<UInt64, UInt32>();

        public bool Read(String libraryFilePath)
        {
            try
            {
                if (!Test(libraryFilePath))
                {
                    Tracer.Warning($"Invalid image library '{libraryFilePath}'");
                    return false;
                }

                Tracer.Verbose($"Reading image library '{libraryFilePath}'");

                // Cleared first so a second Read does not keep old rows; a duplicate hash in the
                // file makes Add throw, which the catch turns into false.
                this._imageOffsets.Clear();

                using (var fileStream = new FileStream(libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var binaryReader = new BinaryReader(fileStream))
                {
                    // Header layout: UInt32 file length at 0, UInt64 hash at 4, image count at 16,
                    // and the table from 32.
                    fileStream.Seek(16, SeekOrigin.Begin);
                    var numberOfImages = binaryReader.ReadUInt32();

                    Tracer.Verbose($"{numberOfImages} images");

                    fileStream.Seek(32, SeekOrigin.Begin);

                    // Each table row is 12 bytes, an 8-byte path hash followed by a 4-byte entry
                    // offset; for example, 3 images fill bytes 32 to 67.
                    for (var i = 0; i < numberOfImages; i++)
                    {
                        var hash = binaryReader.ReadUInt64();
                        var offset = binaryReader.ReadUInt32();
                        this._imageOffsets.Add(hash, offset);
                    }
                }

                this._libraryFilePath = libraryFilePath;

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot read image library '{libraryFilePath}'");
                return false;
            }
        }

        public bool TryGetImageBytes(PluginImageSize imageSize, String imageFileName, out Byte[] imageBytes)
        {
            imageBytes = null;

            try
            {
                // Builds the key the same way the table was hashed: the size's folder name, '?',
                // then the file name, with every '/' turned into '?'. For example, 'icons/a.png'
                // becomes '<folder>?icons?a.png'.
                var path = $"{imageSize.GetFolderName()}?{imageFileName}";

                path = path.Replace('/', '?');

                var hash = path.GetKnuthHash();

                // An unknown hash is logged and returns false with imageBytes still null.
                if (!this._imageOffsets.ContainsKey(hash))
                {
                    Tracer.Warning($"Hash not found for '{imageFileName}' ({imageSize}) in library '{this._libraryFilePath}' - '{path}'");
                    return false;
                }

                var offset = this._imageOffsets[hash];

                using (var fileStream = new FileStream(this._libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var binaryReader = new BinaryReader(fileStream))
                {
                    // At the offset sits 1 key byte, a 4-byte length, then that many masked bytes.
                    fileStream.Seek(offset, SeekOrigin.Begin);

                    var xor = binaryReader.ReadByte();
                    var size = (Int32)binaryReader.ReadUInt32();
                    imageBytes = binaryReader.ReadBytes(size);

                    // Unmasks the data with the entry's own key byte through the Xor extension.
                    imageBytes.Xor(xor);

                    return true;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot read image '{imageFileName}' ({imageSize}) in library '{this._libraryFilePath}'");
                return false;
            }
        }

        /// <summary>
        /// Returns null instead of false when the image is missing or unreadable.
        /// </summary>
        public Byte[] GetImageBytes(PluginImageSize imageSize, String imageFileName) =>
            this.TryGetImageBytes(imageSize, imageFileName, out var imageBytes)
                ? imageBytes
                :  null;

        /// <summary>
        /// Walks every table offset, reads each entry's stored path and keeps those that start with
        /// the size's folder prefix, compared with StartsWithNoCase. Any read failure yields null
        /// rather than a partial list.
        /// </summary>
        public List<PluginImage> GetImageEntries(PluginImageSize imageSize)
        {
            try
            {
                using (var fileStream = new FileStream(this._libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var binaryReader = new BinaryReader(fileStream))
                {
                    var imageFiles = new List<PluginImage>();
                    var libraryFileName = Path.GetFileName(this._libraryFilePath);

                    var pathHeader = $"{imageSize.GetFolderName()}?";
                    var pathHeaderLength = pathHeader.Length;

                    foreach (var offset in this._imageOffsets.Values)
                    {
                        fileStream.Seek(offset, SeekOrigin.Begin);

                        var xor = binaryReader.ReadByte();
                        var bytesLength = (Int32)binaryReader.ReadUInt32();

                        // Skips the key byte, the length field and the image data to reach the
                        // path record; an entry at 100 with 2000 data bytes has its path length at
                        // 2105.
                        fileStream.Seek(offset + 5 + bytesLength, SeekOrigin.Begin);

                        var pathLength = (Int32)binaryReader.ReadUInt32();
                        var pathBytes = binaryReader.ReadBytes(pathLength);

                        // The path is masked with the same key byte as the image data.
                        pathBytes.Xor(xor);

                        var path = Encoding.ASCII.GetString(pathBytes);

                        if (path.StartsWithNoCase(pathHeader))
                        {
                            // Keeps the path minus the folder prefix, so any '?' separators inside
                            // the remainder stay as they are.
                            imageFiles.Add(new PluginImage(path.Substring(pathHeaderLength), libraryFileName));
                        }
                    }

                    return imageFiles;
                }
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot read image list from library '{this._libraryFilePath}'");
                return null;
            }
        }

        /// <summary>
        /// Checks a file without loading its table. The file must be at least 32 bytes, the UInt32
        /// at offset 0 must equal the file length, and the UInt64 at offset 4 must equal the hash
        /// computed from offset 12. Any exception yields false.
        /// </summary>
        public static bool Test(String libraryFilePath)
        {
            try
            {
                Tracer.Verbose($"Testing image library '{libraryFilePath}'");

                using (var fileStream = new FileStream(libraryFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    var length = fileStream.Length;
                    if (length < 32)
                    {
                        Tracer.Warning("File is too small");
                        return false;
                    }

                    // The hash starts at offset 12, past the stored length and hash fields, so
                    // those fields are left out of it.
                    fileStream.Seek(12, SeekOrigin.Begin);
                    var hash = fileStream.GetKnuthHash();

                    using (var binaryReader = new BinaryReader(fileStream))
                    {
                        // Rewinds to read the header, whatever position the hash step left the
                        // stream at.
                        fileStream.Seek(0, SeekOrigin.Begin);

                        if (binaryReader.ReadUInt32() != length)
                        {
                            Tracer.Warning("Wrong size");
                            return false;
                        }

                        if (binaryReader.ReadUInt64() != hash)
                        {
                            Tracer.Warning("Wrong hash");
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, $"Cannot test image library '{libraryFilePath}'");
                return false;
            }
        }
    }
}
