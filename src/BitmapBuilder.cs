namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;

    using SkiaSharp;

    /// <summary>
    /// Provides methods and properties to build a <see cref="BitmapImage"/> bitmap.
    /// </summary>
    public class BitmapBuilder : IDisposable
    {
        /// <summary>
        /// The canvas always draws into the current _bitmap, and the two are only ever replaced
        /// together.
        /// </summary>
        private SKBitmap _bitmap;
        private SKCanvas _canvas;

        /// <summary>
        /// Gets the width in pixels.
        /// </summary>
        public Int32 Width => this._bitmap.Width;

        /// <summary>
        /// Gets height in pixels.
        /// </summary>
        public Int32 Height => this._bitmap.Height;

        private Boolean _disposed = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapBuilder"/> class with the specified bitmap image size.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        /// <param name="height">The height in pixels.</param>
        public BitmapBuilder(Int32 width, Int32 height)
        {
            this.CreateBitmap(width, height);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapBuilder"/> class with the specified bitmap image size.
        /// </summary>
        /// <param name="imageSize">Image size.</param>
        public BitmapBuilder(PluginImageSize imageSize)
        {
            // Only these two sizes are accepted; Width90 gives an 80x80 bitmap and Width60 gives a
            // 50x50 bitmap.
            if (imageSize != PluginImageSize.Width90 && imageSize != PluginImageSize.Width60)
            {
                throw new ArgumentException("Only valid values are 'Width90' or 'Width60'", nameof(imageSize));
            }

            var side = imageSize == PluginImageSize.Width90 ? 80 : 50;
            this.CreateBitmap(side, side);
        }

        private void CreateBitmap(Int32 width, Int32 height)
        {
            // The bitmap is created non-opaque so that the transparent clear keeps an alpha
            // channel.
            this._bitmap = new SKBitmap(width, height, false);

            this._canvas = new SKCanvas(this._bitmap);
            // New pixel memory is cleared so that every image starts fully transparent.
            this.Clear(BitmapColor.Transparent);
        }

        /// <summary>
        /// Gets the bitmap as a byte[] array.
        /// </summary>
        /// <returns>The bitmap as a byte array.</returns>
        public Byte[] ToArray()
        {
            // Pending canvas drawing is flushed so that the bytes include everything drawn so far.
            this._canvas.Flush();

            var bytes = this._bitmap.ToArray();
            return bytes;
        }

        /// <summary>
        /// Gets the bitmap as a rotated byte[] array.
        /// </summary>
        /// <returns>The bitmap as a byte array.</returns>
        public Byte[] ToArray(BitmapRotation bitmapRotation)
        {
            this._canvas.Flush();

            if (bitmapRotation == BitmapRotation.None)
            {
                return this._bitmap.ToArray();
            }

            // The rotated copy exists only long enough to be turned into bytes.
            using (var rotatedBitmap = this._bitmap.Rotate(bitmapRotation))
            {
                var bytes = rotatedBitmap.ToArray();
                return bytes;
            }
        }

        /// <summary>
        /// Gets the bitmap as a <see cref="BitmapImage"/>.
        /// </summary>
        /// <returns>A bitmap image.</returns>
        public BitmapImage ToImage() => this.ToArray().ToImage();

        /// <summary>
        /// Clears the image.
        /// </summary>
        /// <param name="backgroundColor">Color.</param>
        public void Clear(BitmapColor backgroundColor)
        {
            this.Clear(backgroundColor.ARGB);
        }

        /// <summary>
        /// Clears the image.
        /// </summary>
        /// <param name="backgroundColor">Color.</param>
        public void Clear(UInt32 backgroundColor)
        {
            // The UInt32 is read as packed ARGB.
            this._canvas.Clear((SKColor)backgroundColor);
        }


        /// <summary>
        /// Sets the background image.
        /// </summary>
        /// <param name="bitmapImage">Image to set.</param>
        public void SetBackgroundImage(BitmapImage bitmapImage)
        {
            if (bitmapImage == null)
            {
                Tracer.Warning("Cannot set null as background image");
                return;
            }

            var imageInfo = bitmapImage.GetImageInfo();

            // Centres the image on the canvas. An image larger than the canvas gets negative
            // offsets and is clipped equally on both sides. For example, a 100 pixel image on 80
            // pixels is drawn at -10.
            this.DrawImage(bitmapImage, (this.Width - imageInfo.Width) / 2, (this.Height - imageInfo.Height) / 2);
        }

        /// <summary>
        /// Crops the image.
        /// </summary>
        /// <param name="x">The x coordinate to start copying from.</param>
        /// <param name="y">The y coordinate to start copying from.</param>
        /// <param name="width">The width to be copied.</param>
        /// <param name="height">The height to be copied.</param>
        public void Crop(Int32 x, Int32 y, Int32 width, Int32 height)
        {
            this._canvas.Flush();

            // If TryCrop fails, the bitmap and canvas stay unchanged and no error is raised.
            if (this._bitmap.TryCrop(x, y, width, height, out var bytes))
            {
                // The canvas is disposed before the bitmap it draws into. The new canvas starts
                // with the identity matrix, so any earlier Translate or Scale no longer applies
                // after a crop.
                this._canvas.Dispose();
                this._bitmap.Dispose();
                this._bitmap = bytes.ToBitmap();
                this._canvas = new SKCanvas(this._bitmap);
            }
        }

        /// <summary>
        /// Translates the current coordinate system by dx and dy. Draw commands later in the sequence handle the coordinate system moved.
        /// </summary>
        /// <param name="dx">The amount to translate in x.</param>
        /// <param name="dy">The amount to translate in y.</param>
        public void Translate(Single dx, Single dy)
        {
            this._canvas.Translate(dx, dy);
        }

        /// <summary>
        /// Moves the origin to the middle of the bitmap, for example (40, 40) on 80x80. The shift
        /// adds to any transform already applied.
        /// </summary>
        public void TranslateToCenter()
        {
            this.Translate(this._bitmap.Width / 2f, this._bitmap.Height / 2f);
        }

        /// <summary>
        /// Scales the current coordinate system by sx on the x-axis and sy on the y-axis.
        /// </summary>
        /// <param name="scaleX">The amount to scale on the x-axis.</param>
        /// <param name="scaleY">The amount to scale on the y-axis.</param>
        public void Scale(Single scaleX, Single scaleY)
        {
            this._canvas.Scale(scaleX, scaleY);
        }

        /// <summary>
        /// Resets the current coordinate system to the default.
        /// </summary>
        public void ResetMatrix()
        {
            this._canvas.ResetMatrix();
        }

        /// <summary>
        /// Draws the library image.
        /// </summary>
        /// <param name="imageName">The image name from the adjustment images.</param>
        /// <param name="imageSize">The bitmap size.</param>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public void DrawLibraryImage(String imageName, PluginImageSize imageSize, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue)
        {
            this.DrawLibraryImage(imageName, null, imageSize, x, y);
        }

        /// <summary>
        /// Draws the library image.
        /// </summary>
        /// <param name="imageName">Image name.</param>
        /// <param name="imageLibrary">The image library. If <see langword="null" />, use the <code>Default</code> image library.</param>
        /// <param name="imageSize">Image size.</param>
        /// <param name="x">The x coordinate on the canvas.</param>
        /// <param name="y">The y coordinate on the canvas.</param>
        private void DrawLibraryImage(String imageName, String imageLibrary, PluginImageSize imageSize, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue)
        {
            var bytes = PluginImages.Instance.GetImageBytes(imageName, imageLibrary, imageSize);
            // An image that is not found in the library is silently skipped.
            if (bytes != null)
            {
                this.DrawImage(bytes, x, y);
            }
        }

        /// <summary>
        /// Draws an embedded image.
        /// </summary>
        /// <param name="resourceName">The resource name of the image. The resource must be added to the adjustment project.</param>
        /// <param name="x">The x coordinate on the canvas.</param>
        /// <param name="y">The y coordinate on the canvas.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawEmbeddedImage(String resourceName, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue)
        {
            // Read from the plugin's assembly, not from this one.
            var bytes = Assembly.GetCallingAssembly().ReadBinaryFile(resourceName);

            this.DrawImage(bytes, x, y);
        }

        public void DrawImage(BitmapImage image, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None)
        {
            // A null image is passed on as null bytes, which only logs a warning.
            this.DrawImage(image?.ToArray(), x, y, bitmapRotation);
        }

        /// <summary>
        /// Draws a raw byte image, e.g. the content of a JPG or PNG file.
        /// </summary>
        /// <param name="bytes">The raw image bytes</param>
        /// <param name="x">The x coordinate on the canvas.</param>
        /// <param name="y">The y coordinate on the canvas.</param>
        public void DrawImage(Byte[] bytes, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None)
        {
            if (bytes == null)
            {
                Tracer.Warning("Cannot draw null image bytes");
                return;
            }

            using (var bitmap = bytes.ToBitmap())
            {
                this.DrawImage(bitmap, x, y, bitmapRotation);
            }
        }

        private void DrawImage(SKBitmap bitmap, Int32 x = Int32.MinValue, Int32 y = Int32.MinValue, BitmapRotation bitmapRotation = BitmapRotation.None)
        {
            // Int32.MinValue means "centre on this axis", computed from the unrotated bitmap size.
            if (Int32.MinValue == x)
            {
                x = (this.Width - bitmap.Width) / 2;
            }

            if (Int32.MinValue == y)
            {
                y = (this.Height - bitmap.Height) / 2;
            }

            if (bitmapRotation.IsNone())
            {
                this._canvas.DrawBitmap(bitmap, x, y);
            }
            else
            {
                using (var rotatedBitmap = bitmap.Rotate(bitmapRotation))
                {
                    this._canvas.DrawBitmap(rotatedBitmap, x, y);
                }
            }
        }


        /// <summary>
        /// Draws a rectangle in the specified color.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="color">Color.</param>
        public void DrawRectangle(Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color)
        {
            this.DrawRectangle(x, y, width, height, color, false);
        }

        /// <summary>
        /// Fills the rectangle in the specified solid color.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="color">Solid color.</param>
        public void FillRectangle(Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color)
        {
            this.DrawRectangle(x, y, width, height, color, true);
        }

        private void DrawRectangle(Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color, Boolean fill)
        {
            using (var paint = new SKPaint() { Color = ConvertColor(color), Style = fill ? SKPaintStyle.Fill : SKPaintStyle.Stroke })
            {
                this._canvas.DrawRect(x, y, width, height, paint);
            }
        }

        /// <summary>
        /// Draws a circle in the specified color.
        /// </summary>
        /// <param name="centerX">The x coordinate of the circle's center.</param>
        /// <param name="centerY">The y coordinate of the circle's center.</param>
        /// <param name="radius">The circle's radius.</param>
        /// <param name="color">Color.</param>
        public void DrawCircle(Single centerX, Single centerY, Single radius, BitmapColor color)
        {
            this.DrawCircle(centerX, centerY, radius, color, false);
        }

        /// <summary>
        /// Fills a circle in the specified solid color.
        /// </summary>
        /// <param name="centerX">The x coordinate of the circle's center.</param>
        /// <param name="centerY">The y coordinate of the circle's center.</param>
        /// <param name="radius">The circle's radius.</param>
        /// <param name="color">Color.</param>
        public void FillCircle(Single centerX, Single centerY, Single radius, BitmapColor color)
        {
            this.DrawCircle(centerX, centerY, radius, color, true);
        }

        private void DrawCircle(Single centerX, Single centerY, Single radius, BitmapColor color, Boolean fill)
        {
            // Filled circles use StrokeAndFill, while filled rectangles use Fill.
            using (var paint = new SKPaint() { Color = ConvertColor(color), Style = fill ? SKPaintStyle.StrokeAndFill : SKPaintStyle.Stroke })
            {
                this._canvas.DrawCircle(centerX, centerY, radius, paint);
            }
        }

        /// <summary>
        /// Draws a line in the specified color.
        /// </summary>
        /// <param name="x1">X coordinate start point.</param>
        /// <param name="y1">Y coordinate start point.</param>
        /// <param name="x2">X coordinate end point.</param>
        /// <param name="y2">Y coordinate end point.</param>
        /// <param name="color">The line color.</param>
        /// <param name="strokeWidth">The line width.</param>
        public void DrawLine(Single x1, Single y1, Single x2, Single y2, BitmapColor color, Single strokeWidth)
        {
            using (var paint = new SKPaint
            {
                Color = ConvertColor(color),
                StrokeWidth = strokeWidth,
                StrokeJoin = SKStrokeJoin.Miter,
                StrokeMiter = 1,
            })
            {
                this._canvas.DrawLine(x1, y1, x2, y2, paint);
            }
        }

        /// <summary>
        /// Draws a part of a circle with the given center and radius,
        /// with start (0 at 3 o'clock)/sweep (ie 90 at 6 o'clock) angle in degrees.
        /// </summary>
        public void DrawArc(Int32 centerX, Int32 centerY, Int32 radius, Single startAngle, Single sweepAngle, BitmapColor color, Single strokeWidth)
        {
            using (var path = new SKPath())
            {
                // The arc follows the circle inscribed in this square. Because y grows downwards,
                // positive sweep angles turn clockwise.
                var rect = new SKRect(centerX - radius, centerY - radius, centerX + radius, centerY + radius);
                path.AddArc(rect, startAngle, sweepAngle);

                using (var paint = new SKPaint
                {
                    Color = ConvertColor(color),
                    StrokeWidth = strokeWidth,
                    Style = SKPaintStyle.Stroke,
                })
                {
                    this._canvas.DrawPath(path, paint);
                }
            }
        }

        /// <summary>
        /// Draws text. Head lines separated by '\r', '\n' or either '\r' and '\n' are automatically handled and drawn on separate lines. The horizontal
        /// alignment is <see cref="SKTextAlign.Center"/>, and text is vertically aligned to the middle in the given height.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="color">The text color.</param>
        /// <param name="fontSize">The text font size.</param>
        /// <param name="lineHeight">Sets the line height. If 0, uses the text height.</param>
        /// <param name="spaceHeight">Sets the space height between lines.</param>
        public void DrawText(
            String text,
            BitmapColor? color = null,
            Int32 fontSize = 15,
            Int32 lineHeight = 13,
            Int32 spaceHeight = 3)
        {
            this.DrawText(text, 0, 0, this.Width, this.Height, color, fontSize, lineHeight, spaceHeight);
        }

        /// <summary>
        /// Draws text. Head lines separated by '\r', '\n' or either '\r' and '\n' are automatically handled and drawn on separate lines. The horizontal
        /// alignment is <see cref="SKTextAlign.Center"/>, and text is vertically aligned to the middle in the given height.
        /// </summary>
        /// <param name="text">Text to draw.</param>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width available for text.</param>
        /// <param name="height">The height available for text.</param>
        /// <param name="color">Color</param>
        /// <param name="fontSize">The text font size.</param>
        /// <param name="lineHeight">Sets the line height. If 0, uses the text height.</param>
        /// <param name="spaceHeight">Sets the space height between lines.</param>
        public void DrawText(
            String text,
            Int32 x,
            Int32 y,
            Int32 width,
            Int32 height,
            BitmapColor? color = null,
            Int32 fontSize = 15,
            Int32 lineHeight = 13,
            Int32 spaceHeight = 3)
        {
            // Null or empty text draws nothing and is not reported.
            if (String.IsNullOrEmpty(text))
            {
                return;
            }

            using (var paint = new SKPaint())
            {
                var typeFace = BitmapFonts.GetDefaultTypeface();

                paint.Typeface = typeFace;

                for (var charIndex = 0; charIndex < text.Length;)
                {
                    if (Char.IsSurrogatePair(text, charIndex))
                    {
                        charIndex += 2;
                        continue;
                    }

                    var character = text[charIndex];
                    charIndex++;
                    if ((character <= 0xFF) || (SKFontManager.Default.MatchCharacter(character) is not { } characterTypeface))
                    {
                        continue;
                    }

                    paint.Typeface = characterTypeface;
                    break;
                }

                paint.TextSize = fontSize;
                paint.TextAlign = SKTextAlign.Center;
                paint.IsAntialias = true;
                paint.Color = ConvertColor(color ?? BitmapColor.White);

                var lines = SplitLines(text, paint, width);
                // Text made only of whitespace or line separators yields no lines and draws
                // nothing.
                if (lines.Length == 0)
                {
                    return;
                }

                // A lineHeight of 0 or less is replaced by the rounded-up height of the first
                // line's measured bounds.
                if (lineHeight <= 0)
                {
                    var bounds = new SKRect();
                    paint.MeasureText(lines[0], ref bounds);
                    lineHeight = (Int32)Math.Ceiling(bounds.Height);
                }

                if (spaceHeight <= 0)
                {
                    // A non-positive spacing becomes a fifth of the line height, rounded up. For
                    // example, a lineHeight of 13 gives 3.
                    spaceHeight = (Int32)Math.Ceiling(lineHeight / 5f);
                }

                // Total block height, used for vertical centring. For example, 2 lines with
                // lineHeight 13 and spaceHeight 3 give 13 * 2 + 3 = 29.
                var textHeight = (lineHeight * lines.Length) + (spaceHeight * (lines.Length - 1));

                // With SKTextAlign.Center the x coordinate is the middle of each line, not its
                // left edge.
                var xPos = x + width / 2;
                var yPos = y + (height - textHeight) / 2;

                foreach (var line in lines)
                {
                    // DrawText places text by its baseline, so each line's height is added before
                    // drawing. In an 80 pixel high area with 29 pixels of text, yPos starts at (80
                    // - 29) / 2 = 25, and the baselines fall at 38 and 54.
                    yPos += lineHeight;
                    this._canvas.DrawText(line, xPos, yPos, paint);
                    yPos += spaceHeight;
                }
            }
        }

        /// <summary>
        /// Splits the lines.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="paint">The paint.</param>
        /// <param name="maxWidth">The maximum width.</param>
        private static String[] SplitLines(String text, SKPaint paint, Single maxWidth)
        {
            var lines = new List<String>();
            var spaceWidth = paint.MeasureText(" ");

            // Splits on carriage return, line feed and the two-character sequence backslash-n.
            // Empty entries are dropped, so "\r\n" gives no blank line and blank lines in the text
            // are not drawn.
            var paragraphs = text.Split(new[] { "\r", "\n", "\\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var paragraph in paragraphs)
            {
                var words = paragraph.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                var current = new StringBuilder();
                var currentWith = 0F;

                foreach (var word in words)
                {
                    var wordWidth = paint.MeasureText(word);
                    // Candidate width is the current line width plus the word, plus one space
                    // width when the line already holds a word.
                    var width = currentWith + wordWidth;
                    if (current.Length > 0)
                    {
                        width += spaceWidth;
                    }

                    // A word that does not fit ends the current line. A single word wider than
                    // maxWidth is never broken or truncated. If the line is empty, the word goes
                    // out alone on its own line and the line stays empty. Otherwise the word
                    // starts the next line even if it alone overflows.
                    if (width > maxWidth)
                    {
                        if (current.Length == 0)
                        {
                            lines.Add(word);
                        }
                        else
                        {
                            lines.Add(current.ToString());
                            current.Clear();
                            current.Append(word);
                            currentWith = wordWidth;
                        }
                    }
                    else
                    {
                        if (current.Length > 0)
                        {
                            current.Append(' ');
                            currentWith += spaceWidth;
                        }

                        current.Append(word);
                        currentWith += wordWidth;
                    }
                }

                if (current.Length > 0)
                {
                    lines.Add(current.ToString());
                }
            }

            return lines.ToArray();
        }

        private static SKColor ConvertColor(BitmapColor color) => new SKColor(color.ARGB);

        /// <summary>
        /// Creates an action image of the given size, with the image drawn in the upper part
        /// (scaled down if it is too high) and the text drawn below it.
        /// </summary>
        /// <param name="imageSize">The action image size.</param>
        /// <param name="imageBytes">The image buffer.</param>
        /// <param name="text">The action title.</param>
        /// <returns>The action image.</returns>
        public static BitmapImage CreateActionImage(PluginImageSize imageSize, Byte[] imageBytes, String text)
        {
            // The intermediate image is disposed once the result has been built, and the returned
            // image comes from the builder's own bitmap.
            using (var bitmapImage = BitmapImage.FromArray(imageBytes))
            {
                return CreateActionImage(imageSize, bitmapImage, text);
            }
        }

        public static BitmapImage CreateActionImage(PluginImageSize imageSize, BitmapImage bitmapImage, String text)
        {
            // Both arguments are checked before any bitmap is allocated.
            bitmapImage.CheckNullArgument(nameof(bitmapImage));
            text.CheckNullArgument(nameof(text));

            using (var bitmapBuilder = new BitmapBuilder(imageSize))
            {
                const int padding = 9;

                // This value is the height allowed for the picture, and it is also where the text
                // area starts. For Width90 (80 pixels) it is (80 - 18) * 2 / 3 = 41 in integer
                // division. For Width60 (50 pixels) it is (50 - 18) * 2 / 3 = 21.
                var textHeight = (bitmapBuilder.Height - padding * 2) * 2 / 3;
                int y = padding;

                var imageInfo = bitmapImage.GetImageInfo();
                var imageHeight = imageInfo.Height;
                if (imageHeight > textHeight)
                {
                    // The image is scaled to exactly textHeight pixels high, keeping its aspect
                    // ratio. For example, a 60x60 image with textHeight 41 becomes round(60 * 41 /
                    // 60) = 41 pixels wide.
                    var scale = textHeight / (Single)imageHeight;
                    bitmapImage.Resize(Convert.ToInt32(Math.Round(imageInfo.Width * scale)), textHeight);
                }
                else
                {
                    // A shorter image is centred vertically within the picture band. For example,
                    // a 30 pixel image with a 41 pixel band gets y = 9 + 5 = 14.
                    y += (textHeight - imageHeight) / 2;
                }

                // Int32.MinValue as x centres the image horizontally.
                bitmapBuilder.DrawImage(bitmapImage, Int32.MinValue, y);
                // Text fills the area from textHeight down to the bottom padding. For an 80 pixel
                // image that is 80 - 41 - 9 = 30 pixels high.
                bitmapBuilder.DrawText(text, 0, textHeight, bitmapBuilder.Width, bitmapBuilder.Height - textHeight - padding);

                var bitmapImageResult = bitmapBuilder.ToImage();

                return bitmapImageResult;
            }
        }



        /// <summary>
        /// Dispose of native resources
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this._disposed)
            {
                if (disposing)
                {
                    // The canvas is released before the bitmap it targets.
                    if (this._canvas != null)
                    {
                        this._canvas.Dispose();
                        this._canvas = null;
                    }
                    if (this._bitmap != null)
                    {
                        this._bitmap.Dispose();
                        this._bitmap = null;
                    }
                }

                this._disposed = true;
            }
        }

        /// <summary>
        /// Dispose of native resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
