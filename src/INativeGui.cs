namespace Zalbevan
{
    /// <summary>
    /// The host's user interface, handed through to the native layer.
    /// </summary>
    public interface INativeGui
    {
    }
}
