namespace Zalbevan
{
    /// <summary>
    /// Values match Zalbevan.WinApi.AppBarEdge, which NativeBlock.DockWindow casts to.
    /// </summary>
    public enum NativeBlockEdge
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
    }
}
