namespace Zalbevan
{
    /// <summary>
    /// Has no members, so callers can only pass it on or cast it.
    /// </summary>
    public interface INativeSystemEvents
    {
    }
}
