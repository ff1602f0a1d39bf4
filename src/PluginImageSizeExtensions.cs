/*
 * Maps plugin image sizes to a folder name and a pixel size, and parses a size from a string. The
 * two switches must stay in step: each supported value's folder name is its pixel size written as
 * "NxN".
 */
namespace Zalbevan
{
    using System;

    public static class PluginImageSizeExtensions
    {
        /// <summary>
        /// Any value outside the two cases, None included, throws NotSupportedException.
        /// </summary>
        public static String GetFolderName(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width90:
                    return "80x80";
                case PluginImageSize.Width60:
                    return "50x50";
                default:
                    throw new NotSupportedException(String.Format("Invalid plugin image size '{0}'", imageSize));
            }
        }

        public static PluginImageSize GetImageSize(this String imageSizeString)
        {
            // A string that matches no value yields None, which both GetFolderName and GetSize
            // reject.
            return imageSizeString.GetEnumValue(PluginImageSize.None);
        }

        public static Int32 GetSize(this PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width90:
                    return 80;
                case PluginImageSize.Width60:
                    return 50;
                default:
                    throw new NotSupportedException(String.Format("Invalid plugin image size '{0}'", imageSize));
            }
        }
    }
}
