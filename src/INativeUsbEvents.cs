namespace Zalbevan
{
    public interface INativeUsbEvents
    {
    }
}
