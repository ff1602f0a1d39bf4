/*
 * Immutable summary of a bitmap's width, height and frame count, stored as passed with no checks,
 * so zero or negative values are kept.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public class BitmapImageInfo
    {
        public Int32 Width { get; }

        public Int32 Height { get; }

        public Int32 FrameCount { get; }

        public BitmapImageInfo(Int32 width, Int32 height, Int32 frameCount)
        {
            this.Width = width;
            this.Height = height;
            this.FrameCount = frameCount;
        }
    }
}
