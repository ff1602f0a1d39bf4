/*
 * Image operations over BitmapImageBase byte arrays, built on SkiaSharp. Resize, rotate and crop
 * decode the stored bytes to an SKBitmap through ToBitmap, draw onto a new canvas, re-encode the
 * result as PNG through ToArray and store it back with SetBytes; grayscale returns new bytes
 * instead. BitmapImage overrides SetBytes to rerun UpdateImageInfo, which reads width, height and
 * frame count through GetImageInfo, so its size follows every change. Unsupported formats and
 * caught exceptions are logged through Tracer and reported as false or null. BitmapImage instances
 * come only from its static factories, all of which go through TryCreateFromArray.
 */
namespace Zalbevan
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;

    using SkiaSharp;
    using SkiaSharp.Extended.Svg;

    public static class BitmapImageExtensions
    {
        #region BitmapImage

        public static BitmapImage ToImage(this byte[] imageBytes) => BitmapImage.FromArray(imageBytes);

        /// <summary>
        /// True only when the image is non-null and ToArray returns an array; the bytes are not
        /// decoded here.
        /// </summary>
        public static Boolean IsValid(this BitmapImageBase bitmapImage) => bitmapImage?.ToArray() != null;

        public static UInt64 GetKnuthHash(this BitmapImageBase bitmapImage) => bitmapImage?.ToArray().GetKnuthHash() ?? 0;

        /// <summary>
        /// Maps the plugin size to a square target: Width90 becomes 80x80 and Width60 becomes
        /// 50x50, while any other size leaves the image untouched and reports success.
        /// </summary>
        public static Boolean Resize(this BitmapImageBase bitmapImage, PluginImageSize imageSize)
        {
            switch (imageSize)
            {
                case PluginImageSize.Width90:
                    return bitmapImage.Resize(80, 80);

                case PluginImageSize.Width60:
                    return bitmapImage.Resize(50, 50);

                default:
                    return true;
            }
        }

        public static Boolean Resize(this BitmapImageFrame frame, Int32 newWidth, Int32 newHeight)
        {
            // The cast routes the call to the BitmapImageBase overload below; without it, overload
            // resolution would pick this method again and recurse.
            var resized = Resize((BitmapImageBase)frame, newWidth, newHeight);
            if (resized) {
                frame.SetSize(newWidth, newHeight);
            }
            return resized;
        }

        public static Boolean Resize(this BitmapImageBase image, Int32 newWidth, Int32 newHeight)
        {
            // Only a BitmapImage already at the requested size skips work; any other image type is
            // always decoded and re-encoded.
            if (image is BitmapImage bitmapImage && bitmapImage?.Width == newWidth && bitmapImage?.Height == newHeight) {
                return true;
            }

            // ToBitmap returns null for undecodable bytes, which the private Resize turns into a
            // warning and a null result, so the image stays unchanged and false is returned.
            using (var bitmap = image.ToBitmap()) {
                var imageBytes = bitmap.Resize(newWidth, newHeight);
                if (imageBytes == null) {
                    return false;
                }

                // For a BitmapImage, SetBytes also reruns UpdateImageInfo on the new PNG; SetSize
                // then records the requested size for every image type.
                image.SetBytes(imageBytes);
                image.SetSize(newWidth, newHeight);
                return true;
            }
        }

        /// <summary>
        /// Returns PNG bytes of the bitmap scaled to exactly newWidth by newHeight, or null when
        /// there is no bitmap to scale.
        /// </summary>
        private static Byte[] Resize(this SKBitmap originalBitmap, Int32 newWidth, Int32 newHeight)
        {
            if (originalBitmap == null) {
                Tracer.Warning("Cannot resize unsupported image type");
                return null;
            }
            // A matching size skips drawing and only re-encodes, so the result is PNG even if the
            // source bytes were another format.
            if (newWidth == originalBitmap.Width && newHeight == originalBitmap.Height) {
                return originalBitmap.ToArray();
            }

            using (var resizedBitmap = new SKBitmap(newWidth, newHeight, isOpaque: false)) {
                using (var canvas = new SKCanvas(resizedBitmap)) {
                    using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = false, IsDither = false }) {
                        // Only a 72-pixel-wide target gets the 5x5 matrix convolution, centered on
                        // kernel element (2,2) with clamped edges; every other width is scaled
                        // with the plain high-quality filter.
                        if (newWidth == 72) {
                            paint.ImageFilter = SKImageFilter.CreateMatrixConvolution(
                                new SKSizeI(5, 5), new float[] { 1, 4, 6, 4, 1, 4, 16, 24, 16, 4, 6, 24, -476, 24, 6, 4, 16, 24, 16, 4, 1, 4, 6, 4, 1, },
                                -0.00390625f, 0,
                                new SKPointI(2, 2), // Center point
                                SKMatrixConvolutionTileMode.Clamp, true);
                        }
                        // Clearing to opaque black before drawing means transparent source pixels
                        // come out black in the result.
                        canvas.Clear(SKColors.Black);
                        // The whole source rectangle is stretched onto the whole target, so aspect
                        // ratio is not kept: a 200x100 source resized to 80x80 is scaled by 0.4
                        // horizontally and 0.8 vertically.
                        canvas.DrawBitmap(originalBitmap,
                                          SKRect.Create(0, 0, originalBitmap.Width, originalBitmap.Height),
                                          SKRect.Create(0, 0, newWidth, newHeight),
                                          paint);
                        canvas.Flush();

                        return resizedBitmap.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// None succeeds without touching the image; otherwise the bytes are decoded, rotated,
        /// re-encoded as PNG and stored, and a BitmapImage picks up the swapped width and height
        /// through SetBytes.
        /// </summary>
        public static Boolean Rotate(this BitmapImageBase image, BitmapRotation bitmapRotation)
        {
            if (bitmapRotation == BitmapRotation.None) {
                return true;
            }
            // A null image passes null bytes to TryRotate, which logs and fails, so false is
            // returned without dereferencing the image.
            var rotated = TryRotate(image?.ToArray(), bitmapRotation, out var rotatedBytes);
            if (rotated) {
                image.SetBytes(rotatedBytes);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves newBytes null on every failure path; the rotated SKBitmap returned by Rotate is
        /// disposed here once encoded.
        /// </summary>
        private static Boolean TryRotate(Byte[] originalBytes, BitmapRotation bitmapRotation, out Byte[] newBytes)
        {
            newBytes = null;
            if (originalBytes == null) {
                Tracer.Warning("Cannot rotate null image");
                return false;
            }
            using (var originalBitmap = originalBytes.ToBitmap()) {
                if (originalBitmap == null) {
                    Tracer.Warning("Cannot rotate unsupported image type");
                    return false;
                }
                using (var rotatedBitmap = originalBitmap.Rotate(bitmapRotation)) {
                    newBytes = rotatedBitmap.ToArray();
                    return true;
                }
            }
        }

        /// <summary>
        /// Decodes, crops through TryCrop and stores the cropped PNG; on failure the stored bytes
        /// are left as they were.
        /// </summary>
        public static Boolean Crop(this BitmapImageBase originalBitmap, Int32 x, Int32 y, Int32 width, Int32 height)
        {
            if (originalBitmap == null) {
                Tracer.Warning("Cannot crop null image");
                return false;
            }
            using (var bitmap = originalBitmap.ToBitmap()) {
                var newBitmap = bitmap.TryCrop(x, y, width, height, out var croppedBytes);
                if (newBitmap) {
                    originalBitmap.SetBytes(croppedBytes);
                    return true;
                }
                return false;
            }
        }

        public static Boolean TryCrop(this SKBitmap originalBitmap, Int32 x, Int32 y, Int32 width, Int32 height, out Byte[] croppedBytes)
        {
            croppedBytes = null;
            if (originalBitmap == null) {
                Tracer.Warning("Cannot crop null image");
                return false;
            }
            // Only the right and bottom edges are checked against the bitmap: on a 100x100 image,
            // x 60 with width 50 reaches 110 and is rejected.
            if (x + width > originalBitmap.Width || y + height > originalBitmap.Height) {
                Tracer.Warning("Cannot crop image of this size");
                return false;
            }
            try {
                using (var croppedImage = new SKBitmap(width, height, isOpaque: false)) {
                    // Cropping
                    using (var canvas = new SKCanvas(croppedImage)) {
                        using (var image = SKImage.FromBitmap(originalBitmap)) {
                            // The source rectangle from (x,y) to (x+width,y+height) maps
                            // one-to-one onto the new bitmap, so no scaling happens.
                            canvas.DrawImage(image,
                                             new SKRect(x, y, width + x, height + y),
                                             new SKRect(0, 0, width, height));
                        }
                    }
                    croppedBytes = croppedImage.ToArray();
                    return true;
                }
            }
            catch (Exception e) {
                Tracer.Error(e, "Error cropping image");
                return false;
            }
        }

        public static Byte[] GetArgbBytes(this BitmapImageBase image) => image?.ToArray().GetArgbBytes();

        /// <summary>
        /// Returns the raw pixel memory of the decoded bitmap, four bytes per pixel in the Bgra8888
        /// layout that ToBitmap requests, or null when the bytes cannot be decoded.
        /// </summary>
        public static Byte[] GetArgbBytes(this Byte[] bytes)
        {
            if (bytes == null) {
                Tracer.Warning("Cannot get argb bytes of null image");
                return null;
            }
            using (var bitmap = bytes.ToBitmap()) {
                if (bitmap == null) {
                    return null;
                }
                // Pixels has one entry per pixel, so an 80x80 image gives a 25,600-byte buffer for
                // Marshal.Copy to fill from the pixel pointer.
                var imageBytes = new Byte[bitmap.Pixels.Length * 4];
                Marshal.Copy(bitmap.GetPixels(), imageBytes, 0, imageBytes.Length);
                return imageBytes;
            }
        }

        /// <summary>
        /// Reads width, height and frame count from the codec header without decoding pixels;
        /// unsupported formats and exceptions give null, which UpdateImageInfo answers by swapping
        /// in a placeholder image.
        /// </summary>
        public static BitmapImageInfo GetImageInfo(this BitmapImageBase image)
        {
            if (image == null) {
                Tracer.Warning("Cannot get info of null image");
                return null;
            }
            try {
                using (var bitmapStream = image.ToStream()) {
                    using (var bitmapCodec = SKCodec.Create(bitmapStream)) {
                        if (bitmapCodec == null) {
                            Tracer.Warning("Image format not supported");
                            return null;
                        }
                        var bitmapFormat = bitmapCodec.Info;
                        return new BitmapImageInfo(bitmapFormat.Width, bitmapFormat.Height, bitmapCodec.FrameCount);
                    }
                }
            }
            catch (Exception e) {
                Tracer.Error(e, "Cannot get image info");
                return null;
            }
        }

        /// <summary>
        /// Decodes every frame of a possibly animated image and renders each as a width by height
        /// PNG: the frame is scaled to width-10 by height-10 and drawn at (5,5) on black, leaving a
        /// 5-pixel border, so a 90x90 request holds an 80x80 picture. A null image, an unsupported
        /// format, zero frames or any exception gives null.
        /// </summary>
        public static BitmapImageFrame[] GetImageFrames(this BitmapImageBase image, Int32 width, Int32 height)
        {
            if (image == null) {
                Tracer.Warning("Cannot get frames of null image");
                return null;
            }
            try {
                using (var bitmapStream = image.ToStream()) {
                    using (var bitmapCodec = SKCodec.Create(bitmapStream)) {
                        if (bitmapCodec == null) {
                            Tracer.Warning("Image format not supported");
                            return null;
                        }
                        if (bitmapCodec.FrameCount == 0) {
                            return null;
                        }
                        var bitmapFrames = new BitmapImageFrame[bitmapCodec.FrameCount];
                        // One builder is reused for all frames and cleared before each draw, so no
                        // earlier frame shows through.
                        using (var bitmapBuilder = new BitmapBuilder(width, height)) {
                            for (var index = 0; index < bitmapCodec.FrameCount; index++) {
                                var frameOptions = bitmapCodec.FrameInfo[index];
                                // Each frame is decoded at the codec's full size in Bgra8888, with
                                // the index in SKCodecOptions selecting which frame GetPixels
                                // fills.
                                var frameInfo = new SKImageInfo(bitmapCodec.Info.Width, bitmapCodec.Info.Height) { ColorType = SKColorType.Bgra8888 };
                                using (var frameBitmap = new SKBitmap(frameInfo)) {
                                    var pixels = frameBitmap.GetPixels();
                                    var decodeOptions = new SKCodecOptions(index);
                                    bitmapCodec.GetPixels(frameInfo, pixels, decodeOptions);
                                    // This goes through the private Resize, so when width is 82
                                    // the inner width 72 also triggers its convolution filter; the
                                    // result is PNG bytes.
                                    var resizedBitmap = frameBitmap.Resize(width - 10, height - 10);
                                    bitmapBuilder.Clear(BitmapColor.Black);
                                    bitmapBuilder.DrawImage(resizedBitmap, 5, 5, BitmapRotation.None);

                                    bitmapFrames[index] = new BitmapImageFrame(index, frameOptions.Duration, bitmapBuilder.ToArray(), width, height);
                                }
                            }
                        }
                        Tracer.Trace($"{bitmapFrames.Length} frames in image");
                        return bitmapFrames;
                    }
                }
            }
            catch (Exception e) {
                Tracer.Error(e, "Cannot get image frames");
                return null;
            }
        }

        /// <summary>
        /// Returns a new bitmap the caller must dispose. Quarter turns swap width and height; the
        /// canvas is rotated about the target's center and the source is drawn centered on it. For
        /// a 100x50 source and Rotate90 the target is 50x100, the source is drawn at (-25,25), and
        /// the turn about (25,50) lands it exactly inside. Odd size differences are halved with
        /// integer division.
        /// </summary>
        internal static SKBitmap Rotate(this SKBitmap bitmap, BitmapRotation bitmapRotation)
        {
            var rotatedBitmap = bitmapRotation.SwapSides() ? new SKBitmap(bitmap.Height, bitmap.Width) : new SKBitmap(bitmap.Width, bitmap.Height);

            using (var canvas = new SKCanvas(rotatedBitmap)) {
                canvas.Clear();
                switch (bitmapRotation) {
                    case BitmapRotation.None:
                        break;
                    case BitmapRotation.Rotate90:
                        canvas.RotateDegrees(90f, rotatedBitmap.Width / 2, rotatedBitmap.Height / 2);
                        break;
                    case BitmapRotation.Rotate180:
                        canvas.RotateDegrees(180f, rotatedBitmap.Width / 2, rotatedBitmap.Height / 2);
                        break;
                    case BitmapRotation.Rotate270:
                        canvas.RotateDegrees(-90f, rotatedBitmap.Width / 2, rotatedBitmap.Height / 2);
                        break;
                }
                canvas.DrawBitmap(bitmap, (rotatedBitmap.Width - bitmap.Width) / 2, (rotatedBitmap.Height - bitmap.Height) / 2);
            }
            return rotatedBitmap;
        }

        public static BitmapImage MakeGrayscale(this BitmapImage originalBitmap)
        {
            var bytes = originalBitmap.MakeGrayscaleBytes();
            return bytes != null ? bytes.ToImage() : null;
        }

        public static Byte[] MakeGrayscaleBytes(this BitmapImage originalBitmap)
        {
            if (originalBitmap == null) {
                Tracer.Warning("Cannot grayscale null image");
                return null;
            }
            try {
                // Refreshes Width and Height from the current bytes to size the target; if they
                // cannot be decoded, UpdateImageInfo first swaps in the placeholder image, and
                // that image is what gets grayscaled.
                originalBitmap.UpdateImageInfo();
                using (var grayscaledBitmap = new SKBitmap(originalBitmap.Width, originalBitmap.Height, isOpaque: false)) {
                    using (var canvas = new SKCanvas(grayscaledBitmap)) {
                        using (var bitmap = originalBitmap.ToBitmap())
                        using (var image = SKImage.FromBitmap(bitmap)) {
                            using (var paint = new SKPaint()) {
                                // Rec 709 luma coefficients
                                float[] colorMatrixMembers = new[] {
                                    0.21F, 0.72F, 0.07F, 0, 0,
                                    0.21F, 0.72F, 0.07F, 0, 0,
                                    0.21F, 0.72F, 0.07F, 0, 0,
                                    0,     0,     0,     1, 0
                                };

                                // Each of red, green and blue becomes 0.21R+0.72G+0.07B while
                                // alpha is kept, so pure red (255,0,0) turns into about
                                // (54,54,54).
                                paint.ColorFilter = SKColorFilter.CreateColorMatrix(colorMatrixMembers);
                                canvas.Clear();
                                canvas.DrawImage(image, 0, 0, paint);
                            }
                        }
                    }
                    return grayscaledBitmap.ToArray();
                }
            }
            catch (Exception e) {
                Tracer.Error(e, "Error grayscaling image");
                return null;
            }
        }
        #endregion

        #region SKBitmap

        internal static Byte[] ToArray(this SKBitmap bitmap)
        {
            using (var skData = bitmap.Encode(SKEncodedImageFormat.Png, 100)) {
                return skData.ToArray();
            }
        }

        /// <summary>
        /// Creates the directory if needed and overwrites any existing file; IO or encoding errors
        /// are logged as a warning and return false.
        /// </summary>
        internal static Boolean SaveTo(this SKBitmap bitmap, String filePath)
        {
            try {
                IoHelpers.EnsureFileDirectoryExists(filePath);
                using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write)) {
                    using (var skData = bitmap.Encode(SKEncodedImageFormat.Png, 100)) {
                        skData.SaveTo(fileStream);
                        return true;
                    }
                }
            }
            catch (Exception e) {
                Tracer.Warning(e, $"Cannot save bitmap to '{filePath}'");
                return false;
            }
        }
        #endregion

        #region Convert

        internal static SKBitmap ToBitmap(this BitmapImageBase image) => image.ToArray().ToBitmap();

        /// <summary>
        /// The codec is created only to read the header and detect unsupported formats; decoding
        /// then uses that header with the color type forced to Bgra8888, so every bitmap here
        /// shares one pixel layout. Null bytes make the MemoryStream constructor throw.
        /// </summary>
        internal static SKBitmap ToBitmap(this Byte[] imageBytes)
        {
            using (var skStream = new MemoryStream(imageBytes)) {
                using (var bitmapCodec = SKCodec.Create(skStream)) {
                    if (bitmapCodec == null) {
                        Tracer.Warning("Image format not supported");
                        return null;
                    }
                    var bitmapFormat = bitmapCodec.Info;
                    bitmapFormat.ColorType = SKColorType.Bgra8888;
                    return SKBitmap.Decode(imageBytes, bitmapFormat);
                }
            }
        }
        #endregion

        #region Svg

        /// <summary>
        /// Non-vector and null images are returned unchanged. SVG content is loaded at a square
        /// size taken from imageSize, drawn onto a transparent bitmap of that size and returned as
        /// a new PNG BitmapImage.
        /// </summary>
        public static BitmapImage VectorToBitmap(this BitmapImage bitmapImage, PluginImageSize imageSize)
        {
            if (bitmapImage?.IsVectorImage != true) {
                return bitmapImage;
            }
            var size = imageSize.GetSize();
            var svg = new SKSvg(new SKSize(size, size));
            using (var stream = new MemoryStream(bitmapImage.ToArray())) {
                svg.Load(stream);
            }
            using (var skBitmap = new SKBitmap(size, size, isOpaque: false)) {
                using (var canvas = new SKCanvas(skBitmap)) {
                    canvas.Clear();
                    canvas.DrawPicture(svg.Picture);
                    canvas.Flush();
                }
                return skBitmap.ToArray().ToImage();
            }
        }
        #endregion
    }

    /// <summary>
    /// Image whose width, height and FrameCount follow its bytes, since every SetBytes reruns
    /// UpdateImageInfo; the private constructor leaves the static factories as the only way to
    /// create one.
    /// </summary>
    [Serializable]
    public sealed class BitmapImage : BitmapImageBase
    {
        /// <summary>
        /// Zero until UpdateImageInfo runs; after that it holds the codec's frame count, so an
        /// animated image reports more than one.
        /// </summary>
        public Int32 FrameCount { get; private set; } = 0;

        private BitmapImage(Byte[] bytes)
            : base(bytes)
        { }

        internal override void SetBytes(Byte[] bytes)
        {
            base.SetBytes(bytes);
            // UpdateImageInfo can call SetBytes again with the placeholder, so this recursion ends
            // only once GetImageInfo reads the bytes; the placeholder resource has to be a format
            // SKCodec supports.
            this.UpdateImageInfo();
        }

        public void UpdateImageInfo()
        {
            if (this.IsVectorImage) {
                return;
            }
            var imageInfo = this.GetImageInfo();
            if (imageInfo == null) {
                Tracer.Warning("Image type is not supported, using a default one");
                var data = EmbeddedResources.ReadBinaryFile("Zalbevan.Drawing.BitmapImageFormatNotSupported.png");
                this.SetBytes(data);
                return;
            }
            this.SetSize(imageInfo.Width, imageInfo.Height);
            this.FrameCount = imageInfo.FrameCount;
        }

        public static BitmapImage FromArray(Byte[] bytes) => TryCreateFromArray(bytes, out var image) ? image : null;

        public static Boolean TryCreateFromArray(Byte[] bytes, out BitmapImage bitmapImage)
        {
            // Null bytes give a null image, for which IsValid returns false; a non-null image can
            // still come back with false when its ToArray is null, and FromArray then returns
            // null.
            bitmapImage = bytes == null ? null : new BitmapImage(bytes);
            return bitmapImage.IsValid();
        }

        public static BitmapImage FromFile(String filePath) => TryCreateFromFile(filePath, out var image) ? image : null;

        public static Boolean TryCreateFromFile(String filePath, out BitmapImage bitmapImage)
        {
            var bytes = IoHelpers.ReadBinaryFile(filePath);
            return TryCreateFromArray(bytes, out bitmapImage);
        }

        public static BitmapImage FromBase64String(String base64String) => TryCreateFromBase64String(base64String, out var image) ? image : null;

        public static Boolean TryCreateFromBase64String(String base64String, out BitmapImage bitmapImage)
        {
            try {
                var bytes = Convert.FromBase64String(base64String);
                return TryCreateFromArray(bytes, out bitmapImage);
            }
            catch (Exception e) {
                // Malformed or null input throws inside Convert and lands here; only the string's
                // length is logged, not its content.
                Tracer.Error(e, $"Cannot create image from base64 string ({base64String?.Length})");
                bitmapImage = null;
                return false;
            }
        }

        public static BitmapImage FromResource(System.Reflection.Assembly assembly, String filePath) => TryCreateFromResource(assembly, filePath, out var image) ? image : null;

        public static Boolean TryCreateFromResource(System.Reflection.Assembly assembly, String filePath, out BitmapImage bitmapImage)
        {
            try {
                // filePath is overwritten with the resolved name, so the log below shows that name
                // once FindFile has succeeded.
                filePath = assembly.FindFile(filePath);
                var bytes = assembly.ReadBinaryFile(filePath);
                return TryCreateFromArray(bytes, out bitmapImage);
            }
            catch (Exception e) {
                Tracer.Error(e, $"Cannot create byte array from resource '{filePath}'");
                bitmapImage = null;
                return false;
            }
        }
    }
}
