namespace Zalbevan.WinApi
{
    /// <summary>
    /// The shell's ABE_* values; NativeBlockEdge has the same numbers, NativeBlock casts one to
    /// the other.
    /// </summary>
    public enum AppBarEdge
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
    }
}
