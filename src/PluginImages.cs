namespace Zalbevan
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;

    /// <summary>
    /// Serves images from the packed image libraries that ship beside the binaries; a null library
    /// name means the default one.
    /// </summary>
    public class PluginImages
    {
        public static PluginImages Instance { get; } = new PluginImages();

        private readonly ConcurrentDictionary<String, PluginImageLibraryReader> _libraries = new ConcurrentDictionary<String, PluginImageLibraryReader>(StringComparer.InvariantCultureIgnoreCase);

        public Byte[] GetImageBytes(String imageName, String imageLibrary, PluginImageSize imageSize)
        {
            var libraryName = imageLibrary ?? CommonStrings.DefaultImageLibraryName;
            // A library that cannot be read is remembered as null, so it is not read again.
            var library = this._libraries.GetOrAdd(libraryName, name =>
            {
                var reader = new PluginImageLibraryReader();
                return reader.Read(Path.Combine(Helpers.GetZalbevanBinaryDirectory(), name)) ? reader : null;
            });
            return library?.GetImageBytes(imageSize, imageName);
        }

        public BitmapImage GetImage(String imageName, String imageLibrary, PluginImageSize imageSize) => BitmapImage.FromArray(this.GetImageBytes(imageName, imageLibrary, imageSize));

        /// <summary>
        /// A localized image lives in a folder named after the language; without one the plain
        /// image is used.
        /// </summary>
        public BitmapImage GetImage(String imageName, String imageLibrary, PluginImageSize imageSize, String languageCode)
            => BitmapImage.FromArray(this.GetImageBytes($"{languageCode}/{imageName}", imageLibrary, imageSize) ?? this.GetImageBytes(imageName, imageLibrary, imageSize));
    }
}
