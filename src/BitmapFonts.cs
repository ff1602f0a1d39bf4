/*
 * Loads the embedded font resource into a Skia typeface on the first call and keeps it in a static
 * field, so later calls return that same instance.
 */
namespace Zalbevan
{
    using System.IO;
    using System.Reflection;

    using SkiaSharp;

    public sealed class BitmapFonts
    {
        private static SKTypeface _typeface;

        public static SKTypeface GetDefaultTypeface()
        {
            if (_typeface == null) {
                var stream = GetDefaultFontStream();
                _typeface = SKTypeface.FromStream(stream);
            }
            return _typeface;
        }

        public static Stream GetDefaultFontStream() => Assembly.GetExecutingAssembly().GetStream("Zalbevan.Drawing.Fonts.TypeMates - Cera Compact Pro Light.otf");
    }
}
