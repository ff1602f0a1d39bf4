namespace Zalbevan
{
    public interface INativeKeyboard
    {
    }
}
