namespace Zalbevan.Tests
{
    using System;
    using System.Text;
    using SkiaSharp;
    using Xunit;

    public class ImageTests
    {
        /// <summary>
        /// Fills a bitmap with one color and encodes it at quality 90, which only lossy formats
        /// such as JPEG use.
        /// </summary>
        internal static Byte[] MakeImage(SKEncodedImageFormat format, Int32 width, Int32 height, SKColor color)
        {
            using (var bitmap = new SKBitmap(width, height))
            {
                bitmap.Erase(color);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(format, 90))
                {
                    return data.ToArray();
                }
            }
        }

        private static SKColor PixelAt(Byte[] png, Int32 x, Int32 y)
        {
            using (var bitmap = SKBitmap.Decode(png))
            {
                return bitmap.GetPixel(x, y);
            }
        }

        [Fact]
        public void BitmapImageLoadsRotatesAndResizes()
        {
            // JPEG is lossy, so the later pixel check only asks for red above 200 rather than an
            // exact color.
            var image = BitmapImage.FromArray(MakeImage(SKEncodedImageFormat.Jpeg, 40, 20, SKColors.Red));
            Assert.Equal((40, 20), (image.Width, image.Height));

            Assert.True(image.Rotate(BitmapRotation.Rotate90));
            Assert.Equal((20, 40), (image.Width, image.Height));

            Assert.True(image.Resize(PluginImageSize.Width60));
            // Width60 gives 50×50 even for a 20×40 image, so the aspect ratio is not kept.
            Assert.Equal((50, 50), (image.Width, image.Height));
            Assert.True(PixelAt(image.ToArray(), 25, 25).Red > 200);
        }

        [Fact]
        public void UnsupportedBytesFallBackToThePlaceholder()
        {
            var image = BitmapImage.FromArray(new Byte[] { 1, 2, 3 });
            // Bytes that cannot be decoded give an 80×80 placeholder instead of an exception.
            Assert.Equal((80, 80), (image.Width, image.Height));
        }

        [Fact]
        public void VectorImageRendersToBitmap()
        {
            var svg = Encoding.UTF8.GetBytes("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 10 10'><rect width='10' height='10' fill='#00ff00'/></svg>");
            var image = BitmapImage.FromArray(svg);
            Assert.True(image.IsVectorImage);

            // Width90 renders the vector image at 80×80; the pixel near the far corner shows the
            // fill covers the whole area.
            var bitmap = image.VectorToBitmap(PluginImageSize.Width90);
            Assert.False(bitmap.IsVectorImage);
            Assert.Equal((80, 80), (bitmap.Width, bitmap.Height));
            Assert.Equal(SKColors.Lime, PixelAt(bitmap.ToArray(), 75, 75));
        }

        [Fact]
        public void BitmapBuilderDrawsRectanglesImagesAndText()
        {
            const Int32 side = 80;
            using (var builder = new BitmapBuilder(PluginImageSize.Width90))
            {
                builder.Clear(BitmapColor.Black);
                builder.FillRectangle(0, 0, 10, 10, new BitmapColor(255, 0, 0));
                // The image is a resource of this assembly, as of a plugin's own.
                builder.DrawEmbeddedImage(EmbeddedResources.FindFile("dot.png"), 20, 2);
                // The text box is the lower half: it starts at y = 40 and is 40 pixels high.
                builder.DrawText("WWW", 0, side / 2, side, side / 2, BitmapColor.White, 20);

                var png = builder.ToArray();
                Assert.Equal(SKColors.Red, PixelAt(png, 5, 5));
                Assert.Equal(SKColors.Lime, PixelAt(png, 22, 4));
                using (var bitmap = SKBitmap.Decode(png))
                {
                    Assert.Equal((side, side), (bitmap.Width, bitmap.Height));
                    // The text (drawn with the default font) lights up pixels in the lower half.
                    Assert.Contains(bitmap.Pixels, p => p.Red > 128 && p.Green > 128 && p.Blue > 128);
                }
            }
        }
    }
}
