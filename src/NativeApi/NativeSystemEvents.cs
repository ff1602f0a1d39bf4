namespace Zalbevan
{
    public class NativeSystemEvents : INativeSystemEvents
    {
    }
}
