// Stand-in for SKSvg of the package SkiaSharp.Extended.Svg, which the registry does not serve.
// It hands the SVG on to the served Svg.Skia and records the drawing scaled to the canvas size.
namespace SkiaSharp.Extended.Svg
{
    using System;
    using System.IO;

    public class SKSvg
    {
        private readonly SKSize _canvasSize;

        public SKPicture Picture { get; private set; }

        public SKSvg(SKSize canvasSize) => this._canvasSize = canvasSize;

        public SKPicture Load(Stream stream)
        {
            using (var svg = new global::Svg.Skia.SKSvg())
            {
                var source = svg.Load(stream);
                var bounds = source?.CullRect ?? SKRect.Empty;
                using (var recorder = new SKPictureRecorder())
                {
                    var canvas = recorder.BeginRecording(new SKRect(0, 0, this._canvasSize.Width, this._canvasSize.Height));
                    if (!bounds.IsEmpty)
                    {
                        // Fit the drawing into the canvas, keeping its aspect ratio.
                        var scale = Math.Min(this._canvasSize.Width / bounds.Width, this._canvasSize.Height / bounds.Height);
                        canvas.Scale(scale);
                        canvas.Translate(-bounds.Left, -bounds.Top);
                        canvas.DrawPicture(source);
                    }
                    this.Picture = recorder.EndRecording();
                }
            }
            return this.Picture;
        }
    }
}
