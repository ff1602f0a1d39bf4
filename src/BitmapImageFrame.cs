/*
 * Holds one frame of a bitmap sequence: its position, its duration, its bytes (handed to the base
 * class) and its size.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public sealed class BitmapImageFrame : BitmapImageBase
    {
        public Int32 Index { get; }

        public Int32 Duration { get; }

        public BitmapImageFrame(Int32 index, Int32 duration, Byte[] bytes, Int32 width, Int32 height)
            : base(bytes)
        {
            this.Index = index;
            this.Duration = duration;

            this.SetSize(width, height);
        }
    }
}
