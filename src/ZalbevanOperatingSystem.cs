namespace Zalbevan
{
    using System;

    [Flags]
    public enum ZalbevanOperatingSystem
    {
        None = 0,
        Win = 1,
        Mac = 2,
        All = 0xFF,
    }
}
