namespace Zalbevan
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [DebuggerDisplay("A {A} R {R} G {G} B {B}")]
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapColor : IEquatable<BitmapColor>
    {
        public static BitmapColor White => new BitmapColor(0xFFFFFFFF);

        public static BitmapColor Black => new BitmapColor(0xFF000000);

        /// <summary>
        /// White channels with zero alpha; equality compares all 32 bits, so this differs from
        /// other fully transparent colors.
        /// </summary>
        public static BitmapColor Transparent => new BitmapColor(0x00FFFFFF);

        public uint ARGB { get; }

        public byte A => (byte)((this.ARGB >> 24) & 0xFF);

        public byte R => (byte)((this.ARGB >> 16) & 0xFF);

        public byte G => (byte)((this.ARGB >> 8) & 0xFF);

        public byte B => (byte)(this.ARGB & 0xFF);

        public BitmapColor(Int32 red, Int32 green, Int32 blue)
            : this(red, green, blue, 255)
        { }

        public BitmapColor(BitmapColor baseColor, Int32 alpha)
            : this(baseColor.R, baseColor.G, baseColor.B, alpha)
        { }

        /// <summary>
        /// Components are not masked, so each must be 0–255 or it spills into neighbouring
        /// channels. Example: red 255, green 128, blue 0, alpha 255 gives 0xFFFF8000. Alpha 255
        /// shifted by 24 is a negative Int32, but the unchecked cast keeps the bits.
        /// </summary>
        public BitmapColor(Int32 red, Int32 green, Int32 blue, Int32 alpha)
            : this((UInt32)((alpha << 24) | (red << 16) | (green << 8) | blue))
        { }

        public BitmapColor(UInt32 color)
        {
            this.ARGB = color;
        }

        public override Boolean Equals(Object obj) => (obj is BitmapColor color) ? this.Equals(color) : false;

        public Boolean Equals(BitmapColor that) => this.ARGB == that.ARGB;

        /// <summary>
        /// Uses the ARGB bits directly, so it matches Equals.
        /// </summary>
        public override Int32 GetHashCode() => (Int32)this.ARGB;

        public static Boolean operator == (BitmapColor left, BitmapColor right) => left.Equals(right);

        public static Boolean operator != (BitmapColor left, BitmapColor right) => !(left == right);
    }
}
