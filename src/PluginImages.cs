namespace Zalbevan
{
    using System;
    using System.IO;

    /// <summary>
    /// Library images by name, library and size. Libraries are the packed files that
    /// PluginImageLibraryReader reads, kept in the "ImageLibraries" folder beside the binaries; a
    /// null library name means the default library.
    /// </summary>
    public class PluginImages
    {
        public static PluginImages Instance { get; } = new PluginImages();

        private readonly DictionaryNoCase<PluginImageLibraryReader> _libraries = new DictionaryNoCase<PluginImageLibraryReader>();

        public Byte[] GetImageBytes(String imageName, String imageLibrary, PluginImageSize imageSize)
        {
            var reader = this.GetLibrary(imageLibrary ?? CommonStrings.DefaultImageLibraryName);
            return reader?.GetImageBytes(imageSize, imageName);
        }

        public BitmapImage GetImage(String imageName, String imageLibrary, PluginImageSize imageSize)
            => this.GetImageBytes(imageName, imageLibrary, imageSize)?.ToImage();

        /// <summary>
        /// A localized image lies in a folder named after the language; without one the common
        /// image is used.
        /// </summary>
        public BitmapImage GetImage(String imageName, String imageLibrary, PluginImageSize imageSize, String languageCode)
            => (String.IsNullOrEmpty(languageCode) ? null : this.GetImage($"{languageCode}/{imageName}", imageLibrary, imageSize))
               ?? this.GetImage(imageName, imageLibrary, imageSize);

        /// <summary>
        /// Each library is read once; one that cannot be read is tried again on the next call.
        /// </summary>
        private PluginImageLibraryReader GetLibrary(String imageLibrary)
        {
            lock (this._libraries)
            {
                if (!this._libraries.TryGetValue(imageLibrary, out var reader))
                {
                    reader = new PluginImageLibraryReader();
                    if (!reader.Read(Path.Combine(Helpers.GetZalbevanBinaryDirectory(), "ImageLibraries", imageLibrary)))
                    {
                        return null;
                    }

                    this._libraries[imageLibrary] = reader;
                }

                return reader;
            }
        }
    }
}
