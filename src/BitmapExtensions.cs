using System.IO;
using System.Windows.Media.Imaging;
namespace Zalbevan
{
    using SK = global::SkiaSharp;
    public static class BitmapExtensions
    {
        public static System.Drawing.Bitmap ToDrawingBitmap(this byte[] imageBytes)
        {
            if (imageBytes == null)
            {
                return null;
            }
            // GDI+ reads the stream again when the bitmap is saved or its frames are read, so the
            // stream stays open for the bitmap's lifetime; a MemoryStream holds no handle.
            var ms = new MemoryStream(imageBytes);
            return new System.Drawing.Bitmap(ms);
        }
        public static byte[] ToArray(this System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            using (var ms = new MemoryStream())
            {
                try
                {
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                }
                // It can be a new Bitmap that didn't have a format! Ensure it has PNG!
                catch (System.InvalidOperationException)
                {
                    // A bitmap with no source format can throw here, so a clone is saved in its
                    // place, over whatever the failed save wrote.
                    ms.SetLength(0);
                    using (var clone = (System.Drawing.Image)bitmap.Clone())
                    {
                        clone.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// A null bitmap yields a null byte array before ToImage is called.
        /// </summary>
        public static BitmapImage ToImage(this System.Drawing.Bitmap bitmap) => ToArray(bitmap).ToImage();
        public static SK.SKBitmap ToSKBitmap(this System.Drawing.Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // Saving leaves the position at the end of the stream, and Decode reads from the
                // current position, so the stream must be rewound first.
                ms.Seek(0, SeekOrigin.Begin);
                return SK.SKBitmap.Decode(ms);
            }
        }
        public static SK.SKBitmap ToSKBitmap(this System.Drawing.Icon icon)
        {
            using (var ms = new MemoryStream())
            {
                icon.Save(ms);
                // Rewind for the same reason as the bitmap overload, since Icon.Save also leaves
                // the position at the end.
                ms.Seek(0, SeekOrigin.Begin);
                return SK.SKBitmap.Decode(ms);
            }
        }
        public static byte[] ToArray(this System.Drawing.Icon icon)
        {
            using (_ = new MemoryStream())
            using (var bitmap = icon?.ToBitmap())
            {
                return bitmap?.ToArray();
            }
        }
    }
}
