namespace Zalbevan
{
    using System;

    [Flags]
    public enum ZalbevanOperatingSystem
    {
        Win = 1,
        Mac = 2,
        /// <summary>
        /// All sets the low eight bits, so it covers Win, Mac and any flag added below 0x100.
        /// </summary>
        All = 0xFF,
    }
}
