/*
 * Pairs an image name with an image library, both fixed at construction, and combines them through
 * CombinedString.GetString.
 */
namespace Zalbevan
{
    using System;

    public class PluginImage
    {
        public String ImageName { get; }
        public String ImageLibrary { get; }

        public PluginImage(String imageName, String imageLibrary)
        {
            ImageName = imageName;
            ImageLibrary = imageLibrary;
        }

        public String GetString() => CombinedString.GetString(ImageName, ImageLibrary);
    }
}
