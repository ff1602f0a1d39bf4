namespace Zalbevan
{
    using System;

    /// <summary>
    /// Plugin library image.
    /// </summary>
    public class LibraryImage
    {
        /// <summary>
        /// File name of the image.
        /// </summary>
        public String ImageName { get;}

        /// <summary>
        /// Plugin library where the image is located.
        /// </summary>
        public String LibraryName { get; }

        /// <summary>
        /// Initializes instance of the PluginLibraryImage.
        /// </summary>
        public LibraryImage(String imageName, String imageLibrary)
        {
            // Either value may be null; the one-argument constructor leaves the library unset.
            this.ImageName = imageName;
            this.LibraryName = imageLibrary;
        }

        /// <summary>
        /// Initializes instance of the PluginLibraryImage with image name only.
        /// </summary>
        public LibraryImage(String imageName)
            : this(imageName, null)
        {
        }

        /// <summary>
        /// Returns string representation of the PluginLibraryImage with separator.
        /// </summary>
        public String GetString() => CombinedString.GetString(this.ImageName, this.LibraryName);
    }
}
