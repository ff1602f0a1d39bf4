namespace Zalbevan
{
    using System;

    /// <summary>
    /// Single-precision results for drawing coordinates.
    /// </summary>
    public static class SingleMath
    {
        public static Single Sin(Double angle) => (Single)Math.Sin(angle);

        public static Single Cos(Double angle) => (Single)Math.Cos(angle);
    }
}
