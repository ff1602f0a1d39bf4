namespace Zalbevan
{
    /// <summary>
    /// The values follow declaration order: Left 0, Right 1, Middle 2.
    /// </summary>
    public enum MouseButton
    {
        Left,
        Right,
        Middle,
    }
}
