/*
 * Answers questions about BitmapRotation values: whether a value means no turn, its angle in
 * degrees, and whether it is a quarter turn that swaps width and height, with a generic helper
 * choosing one of two values on that basis.
 */
namespace Zalbevan
{
    using System;

    public static class BitmapRotationExtensions
    {
        public static Boolean IsNone(this BitmapRotation bitmapRotation) => bitmapRotation == BitmapRotation.None;

        public static Single ToDegrees(this BitmapRotation bitmapRotation)
        {
            switch (bitmapRotation) {
                case BitmapRotation.None: return 0;
                case BitmapRotation.Rotate90: return 90;
                case BitmapRotation.Rotate180: return 180;
                case BitmapRotation.Rotate270: return 270;
                // Undefined enum values throw.
                default: throw new ArgumentOutOfRangeException(nameof(bitmapRotation));
            }
        }

        public static Boolean SwapSides(this BitmapRotation bitmapRotation) => BitmapRotation.Rotate90 == bitmapRotation || BitmapRotation.Rotate270 == bitmapRotation;

        public static T SwapSides<T>(this BitmapRotation bitmapRotation, T swapCase, T noSwapCase) => bitmapRotation.SwapSides() ? swapCase : noSwapCase;
    }
}
