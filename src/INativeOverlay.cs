namespace Zalbevan
{
    public interface INativeOverlay
    {
    }
}
